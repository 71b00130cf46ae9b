using System.ServiceModel;
using System.Xml;

/// <summary>
/// Client of the prerequisite service. Its address and binding are the endpoint for contract
/// IPrerequisiteService in the application config (WixInstallBA.exe.config).
/// </summary>
public class PrerequisiteServiceClient : ClientBase<IPrerequisiteService>, IPrerequisiteService
{
    public PrerequisiteServiceClient()
    {
    }

    /// <summary>
    /// Sends a &lt;PrerequisiteMappings&gt;&lt;Components&gt;&lt;Component id/&gt; query and returns
    /// the service's reply, whose Component elements hold File elements with a DownloadURL.
    /// </summary>
    public XmlElement GetPrerequisiteMappings(XmlElement prerequisiteMappings)
    {
        return ((IPrerequisiteService)this).GetPrerequisiteMappings(new GetPrerequisiteMappingsRequest { PrerequisiteMappings = prerequisiteMappings }).GetPrerequisiteMappingsResult;
    }

    GetDataResponse IPrerequisiteService.GetData(GetDataRequest request) => Channel.GetData(request);

    GetDataUsingDataContractResponse IPrerequisiteService.GetDataUsingDataContract(GetDataUsingDataContractRequest request) => Channel.GetDataUsingDataContract(request);

    GetPrerequisiteMappingsResponse IPrerequisiteService.GetPrerequisiteMappings(GetPrerequisiteMappingsRequest request) => Channel.GetPrerequisiteMappings(request);

    GetPrerequisiteManifestsResponse IPrerequisiteService.GetPrerequisiteManifests(GetPrerequisiteManifestsRequest request) => Channel.GetPrerequisiteManifests(request);
}

[MessageContract(WrapperName = "GetPrerequisiteMappings", WrapperNamespace = "http://www.prerequisites.example/", IsWrapped = true)]
public class GetPrerequisiteMappingsRequest
{
    [MessageBodyMember(Name = "prerequisiteMappings", Namespace = "http://www.prerequisites.example/", Order = 0)]
    public XmlElement PrerequisiteMappings;
}

[MessageContract(WrapperName = "GetPrerequisiteMappingsResponse", WrapperNamespace = "http://www.prerequisites.example/", IsWrapped = true)]
public class GetPrerequisiteMappingsResponse
{
    [MessageBodyMember(Namespace = "http://www.prerequisites.example/", Order = 0)]
    public XmlElement GetPrerequisiteMappingsResult;
}

// Nothing calls the other operations, so their messages carry no members here.
[MessageContract(WrapperNamespace = "http://tempuri.org/")]
public class GetDataRequest
{
}

[MessageContract(WrapperNamespace = "http://tempuri.org/")]
public class GetDataResponse
{
}

[MessageContract(WrapperNamespace = "http://tempuri.org/")]
public class GetDataUsingDataContractRequest
{
}

[MessageContract(WrapperNamespace = "http://tempuri.org/")]
public class GetDataUsingDataContractResponse
{
}

[MessageContract(WrapperNamespace = "http://www.prerequisites.example/")]
public class GetPrerequisiteManifestsRequest
{
}

[MessageContract(WrapperNamespace = "http://www.prerequisites.example/")]
public class GetPrerequisiteManifestsResponse
{
}
