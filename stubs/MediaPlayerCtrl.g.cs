// Stand-in for the code that Silverlight's build generates from src/MediaPlayerCtrl.xaml: the named
// element that MediaPlayerCtrl uses, and InitializeComponent creating it.
using System.Windows.Controls;

namespace RenvoLin
{
    public partial class MediaPlayerCtrl
    {
        internal MediaElement MediaElementH264;

        private void InitializeComponent()
        {
            MediaElementH264 = new MediaElement();
        }
    }
}
