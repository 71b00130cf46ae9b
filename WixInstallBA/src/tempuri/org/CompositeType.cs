/*
 * Describes a serializable data contract that carries one required boolean and one optional
 * string. It implements IExtensibleDataObject, so members it does not know about are kept in
 * ExtensionData when data is read and can be written back out unchanged.
 */
namespace tempuri.org {
    
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="CompositeType", Namespace="http://tempuri.org/")]
    public partial class CompositeType : object, global::System.Runtime.Serialization.IExtensibleDataObject {
        
        private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private bool BoolValueField;

        /// <summary>
        /// Backs StringValue, which is left out of serialized output while it is null because its
        /// member is marked EmitDefaultValue=false.
        /// </summary>
        private string StringValueField;
        
        /// <summary>
        /// Holds members found in incoming data that match no property here, so they can be written
        /// back out.
        /// </summary>
        public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <summary>
        /// IsRequired makes deserialization fail when incoming data lacks this member.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public bool BoolValue {
            get {
                return this.BoolValueField;
            }
            set {
                this.BoolValueField = value;
            }
        }
        
        /// <remarks/>
        [global::System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string StringValue {
            get {
                return this.StringValueField;
            }
            set {
                this.StringValueField = value;
            }
        }
    }
}
