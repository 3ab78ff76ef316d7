using TS.UI.Presentations;
using System.Windows;
using System.Windows.Controls;

namespace WhatsApp.Views
{
    /// <summary>
    /// Picks a template from the enclosing USBDebugGuideView's resources by the item's text plus
    /// "Template", e.g. "Step1" gives "Step1Template".
    /// </summary>
    public class ModelTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate template = base.SelectTemplate(item, container);
            if (item == null || container == null)
            {
                return template;
            }

            var view = VisualTreeHelperEx.GetParentObject<USBDebugGuideView>(container);
            // Outside a USBDebugGuideView, the base selector's choice is used.
            if (view == null) return template;
            string templateKey = item.ToString() + "Template";
            try
            {
                template = view.TryFindResource(templateKey) as DataTemplate;
                if (template==null)
                {
                    // "moreTemplate" is used when no key matches or the lookup throws.
                    template = view.TryFindResource("moreTemplate") as DataTemplate;
                }
            }
            catch
            {
                template = view.TryFindResource("moreTemplate") as DataTemplate;
            }

            return template;
        }
    }
}
