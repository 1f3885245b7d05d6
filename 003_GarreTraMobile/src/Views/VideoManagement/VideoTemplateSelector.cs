/*
 * Chooses each video's list template, giving user-flagged videos the disabled template and all
 * others the default one.
 */
using GarreTra.Mobile.Models;
using Xamarin.Forms;

namespace GarreTra.Mobile.Views.VideoManagement
{
    public class VideoTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate DisabledTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A null item or one that is not a VideoModel throws here instead of getting a
            // template.
            return ((VideoModel)item).IsUserFlagged ? DisabledTemplate : DefaultTemplate;
        }
    }
}
