// The install-directory and Windows Defender pages import the assembly's own name as a namespace.
namespace SetupPagesLib { }
