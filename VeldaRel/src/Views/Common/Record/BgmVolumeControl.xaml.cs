/*
 * Shows one background track's name and volume and passes user actions out to the owner.
 * SetMusicName and SetMusicVolume push values in, while the slider handler and the delete button
 * raise MusicVolumeChanged and DeleteMusic. The volume is shown as a whole-number percentage.
 */
namespace VeldaRel.Views.Common.Record
{
    using System.Windows;
    using System.Windows.Controls;


    #region Event Handles

    public delegate void DeleteMusicEventHanle();
    public delegate void MusicVolumeChangedEventHandle(double value);
    #endregion
    public partial class BgmVolumeControl : UserControl
    {
        #region Ctor
        public BgmVolumeControl()
        {
            this.InitializeComponent();
        }
        #endregion

        public void SetMusicName(string name)
        {
            this.NameTextBlock.Text = name;
        }

        public void SetMusicVolume(double value)
        {
            this.VolumeSlider.Value = value;
            // The 0..1 volume is scaled and truncated for display, so 0.456 shows as 45.
            this.VolumeTextBlock.Text = string.Format("{0}", (int)(value * 100));
        }

        #region Events
        public event DeleteMusicEventHanle DeleteMusic;

        protected virtual void OnDeleteMusic()
        {
            if (this.DeleteMusic != null)
                this.DeleteMusic();
        }
        public event MusicVolumeChangedEventHandle MusicVolumeChanged;

        protected virtual void OnMusicVolumeChanged(double value)
        {
            if (this.MusicVolumeChanged != null)
                this.MusicVolumeChanged(value);
        }
        #endregion

        /// <summary>
        /// Unlike SetMusicVolume, this leaves the slider itself alone: it refreshes the percentage
        /// label and forwards the value to MusicVolumeChanged subscribers.
        /// </summary>
        private void BgmVolumeSlider_OnValueChange(double value)
        {
            this.VolumeTextBlock.Text = string.Format("{0}", (int)(value * 100));
            this.OnMusicVolumeChanged(value);
        }

        private void OnDelete(object sender, RoutedEventArgs e)
        {
            this.OnDeleteMusic();
        }
    }
}
