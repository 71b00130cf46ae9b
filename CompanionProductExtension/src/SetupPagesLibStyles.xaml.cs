/*
 * Code-behind for a resource dictionary. Its click handler takes the companion product bound to
 * the clicked button, confirms it appears in the companion list by CheckBoxContent, and finds the
 * secondary sequence named by its SecSeqName. It loads that sequence into the setup view and then
 * advances a page. It stops silently if there is no name or no matching sequence.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CompanionProductExtension
{
    public partial class SetupPagesLibStyles : ResourceDictionary
    {
        public void Button_ClickConfigureSelectedProduct(System.Object sender, RoutedEventArgs e)
        {
            Button? source = sender as Button;
            WixInstallBA.CompanionProductViewModel? clickedCompanionProductModel = source.DataContext as WixInstallBA.CompanionProductViewModel;

            // Find selected CompanionProduct and continue to associated custom user experience
            foreach (WixInstallBA.CompanionProductViewModel companion in WixInstallBA.WixInstallBA.SetupViewModel.CompanionProductsList)
            {
                // Matched on CheckBoxContent, and each path out of this branch breaks, so only the
                // first match is acted on.
                if (companion.CheckBoxContent == clickedCompanionProductModel.CheckBoxContent)
                {
                    // These checks read the clicked model; the loop only confirms that the model's
                    // content appears in the list.
                    if (String.IsNullOrEmpty(clickedCompanionProductModel.SecSeqName))
                        break;

                    WixInstallBA.SecondarySequence? activeSecondarySeq = WixInstallBA.WixInstallBA.SetupModel.LayoutSettings.SecondarySequences.Find(scSeq => scSeq.Action == clickedCompanionProductModel.SecSeqName);
                    if (activeSecondarySeq == null)
                        break;

                    WixInstallBA.WixInstallBA.SetupView.UpdateSecondaryProductUISequenceItems(activeSecondarySeq);

                    // The sequence items are updated first, so the page change happens with the
                    // secondary sequence already loaded.
                    WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChange_Next(sender, e);
                    break;
                }
            }
        }
    }
}
