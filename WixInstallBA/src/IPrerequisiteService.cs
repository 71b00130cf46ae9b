using System.CodeDom.Compiler;
using System.ServiceModel;
using System.ServiceModel.Channels;

/// <summary>
/// IPrerequisiteService interface
/// </summary>
[GeneratedCode("System.ServiceModel", "3.0.0.0")]
[ServiceContract(ConfigurationName = "IPrerequisiteService")]
public interface IPrerequisiteService
{
    /// <summary>
    /// GetData method
    /// </summary>
    [OperationContractAttribute(Action = "http://tempuri.org/IPrerequisiteService/GetData", ReplyAction = "http://tempuri.org/IPrerequisiteService/GetDataResponse")]
    GetDataResponse GetData(GetDataRequest request);

    /// <summary>
    /// GetDataUsingDataContract method
    /// </summary>
    [OperationContractAttribute(Action = "http://tempuri.org/IPrerequisiteService/GetDataUsingDataContract", ReplyAction = "http://tempuri.org/IPrerequisiteService/GetDataUsingDataContractResponse")]
    GetDataUsingDataContractResponse GetDataUsingDataContract(GetDataUsingDataContractRequest request);

    /// <summary>
    /// GetPrerequisiteMappings method
    /// </summary>
    [OperationContractAttribute(Action = "", ReplyAction = "http://www.prerequisites.example/PrerequisiteService/GetPrerequisiteMappingsResponse")]
    GetPrerequisiteMappingsResponse GetPrerequisiteMappings(GetPrerequisiteMappingsRequest request);

    /// <summary>
    /// GetPrerequisiteManifests method
    /// </summary>
    [OperationContractAttribute(Action = "http://www.prerequisites.example/GetPrerequisiteManifests", ReplyAction = "http://www.prerequisites.example/PrerequisiteService/GetPrerequisiteManifestsResponse")]
    GetPrerequisiteManifestsResponse GetPrerequisiteManifests(GetPrerequisiteManifestsRequest request);
}
