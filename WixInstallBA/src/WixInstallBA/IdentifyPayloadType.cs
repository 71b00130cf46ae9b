/*
 * Looks up a package's on-demand download URL, empty when the resolver has none, and checks
 * whether the layout settings hold a feature with that id and a non-empty reference id.
 */
using System;
using System.Linq;

namespace WixInstallBA
{
    public class IdentifyPayloadType
    {
        internal static string GetOnDemandPackageUrl(string packageName)
        {
            string payloadURL = ResolveExternalPayload.Instance.GetPayloadUrl(packageName);

            if (!String.IsNullOrEmpty(payloadURL))
            {
                return payloadURL;
            }
            return String.Empty;
        }

        internal static bool IsPreReqSvcPackage(string packageId)
        {
            if(WixInstallBA.SetupModel.LayoutSettings == null)
            {
                return false;
            }
            // Ids compare case-insensitively through ToLower on both sides.
            return WixInstallBA.SetupModel.LayoutSettings.Features.Where(ft => ft.Id.ToLower() == packageId.ToLower() && !string.IsNullOrEmpty(ft.ReferenceId)).Count() > 0;

        }

    }
}
