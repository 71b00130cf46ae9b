/*
 * Records the install state of one node as either a feature state or a package state, with the
 * other left Unknown, and reduces it to a single Present flag that can be read or written back.
 */
using WixToolset.BootstrapperApplicationApi;

namespace WixInstallBA
{
    public class FeatureNodeStatus
    {
        public FeatureNodeStatus(FeatureState state)
        {
            FeatureState = state;
            PackageState = PackageState.Unknown;
        }

        public FeatureNodeStatus(PackageState state)
        {
            PackageState = state;
            FeatureState = FeatureState.Unknown;
        }

        public FeatureNodeStatus(FeatureNodeStatus featureNodeStatus)
        {
            FeatureState = featureNodeStatus.FeatureState;
            PackageState = featureNodeStatus.PackageState;
        }

        public bool Present
        {
            get
            {
                return PackageState == PackageState.Present || PackageState == PackageState.Superseded || FeatureState == FeatureState.Local || FeatureState == FeatureState.Advertised;
            }
            set
            {
                // Writes go to whichever state is known, checking the package state first; if both
                // are Unknown the write is dropped. A feature built as Advertised reads as
                // present; setting false then true gives Absent and then Local, not Advertised.
                if (PackageState != PackageState.Unknown)
                {
                    PackageState = (value) ? PackageState.Present : PackageState.Absent;
                }
                else if (FeatureState != FeatureState.Unknown)
                {
                    FeatureState = value ? FeatureState.Local : FeatureState.Absent;
                }
            }
        }

        public string Id { get; private set; }

        public FeatureState FeatureState { get; set; }

        public PackageState PackageState { get; set; }
    }
}
