/*
 * Bindable entry in the start-page command list: display text, an image id used to rebuild the
 * image when the skin changes, and the command name and group looked up when it is clicked. Only
 * Image raises change notifications, so later changes to the other properties do not refresh
 * bindings.
 */
using System.Windows;

using Devart.Shell.Common;

namespace Devart.SytaTor.StartPage.ViewModels
{
    internal class RecentItemViewModel : ViewModelBase
    {
        private object image;

        public string Name { get; set; }

        public string FilePath { get; set; }

        public object Image 
        { 
            get
            {
                return this.image;
            }

            set
            {
                if (this.image != value)
                {
                    this.image = value;
                    this.OnPropertyChanged("Image");
                }
            }
        }

        public int ImageId { get; set; }

        public string CommandName { get; set; }

        public string CommandGroup { get; set; }

        public Visibility TooltipVisibility
        {
            get
            {
                // The tooltip appears only when FilePath is non-empty; Hidden keeps the element's
                // layout space.
                if (!string.IsNullOrEmpty(this.FilePath))
                {
                    return Visibility.Visible;
                }

                return Visibility.Hidden;
            }
        }
    }
}
