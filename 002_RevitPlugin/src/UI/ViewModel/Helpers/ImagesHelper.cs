using System.IO;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace RevitPlugin.UI.ViewModel.Helpers
{
    internal class ImagesHelper
    {
        public static BitmapImage GetIcon(string ico)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            BitmapImage bImg = new BitmapImage();
            // ico must be the full manifest resource name of an embedded file.
            using (Stream iconStream = asm.GetManifestResourceStream(ico))
            {
                bImg.BeginInit();
                bImg.StreamSource = iconStream;
                // OnLoad decodes the whole stream during EndInit, so the image stays usable after
                // the using block disposes the stream.
                bImg.CacheOption = BitmapCacheOption.OnLoad;
                bImg.EndInit();
            }
            return bImg;
        }
    }
}
