using System.Windows;
using System.Windows.Controls;
using TelteVel.Models;

namespace TelteVel.Views.Controls
{
    /// <summary>The test page: plays the test sound with its animation; without sound the user goes on to the help page.</summary>
    public partial class TestRunning : UserControl
    {
        const int TestSoundFrames = 1; // frames of Resources\Images\TestSound.gif
        private readonly string testSoundGif;

        public TestRunning()
        {
            InitializeComponent();
            testSoundGif = CommonUtils.GetResourceFilename(TestSoundPanel);
            CommonUtils.AudioCheckObj = new AudioDiag();
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            PlayButton.IsEnabled = false;
            CommonUtils.AnimateTestSound(TestSoundPanel, testSoundGif, TestSoundFrames,
                (s, args) => PlayButton.IsEnabled = true);
        }

        private void NoSoundButton_Click(object sender, RoutedEventArgs e)
        {
            CommonUtils.PreviousPage = this;
            CommonUtils.MainVMInstance.CurrentPage = CommonUtils.GetAudioInfoPage();
        }
    }
}
