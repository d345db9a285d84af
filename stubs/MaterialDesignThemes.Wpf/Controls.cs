// Stand-in for MaterialDesignThemes.Wpf (not served by NuGet): DialogHost and PopupBox, which
// EgnyteConnect.xaml places; each shows the content it is given.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public class DialogHost : ContentControl
    {
    }

    public class PopupBox : ContentControl
    {
    }
}
