/*
 * Gives the comment page's popup a template with one "Delete comment" button bound to the delete
 * command; the constructor installs it once the XAML has loaded.
 */
using RalteLix.ViewModels;
using RalteLix.Utilities;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    public partial class CommentPage : ContentPage, IHasCollectionView
    {
        public CommentPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates popupLayout from the XAML.
            popupLayout.PopupView.ContentTemplate = CreateCommentOptionsTemplate();
        }

        /// <summary>
        /// The lambda runs whenever the template is inflated, so each popup gets fresh controls.
        /// </summary>
        private static DataTemplate CreateCommentOptionsTemplate() => new DataTemplate(() =>
        {
            var grid = new Grid
            {
                BackgroundColor = Color.White
            };

            var deleteButton = new SfButton
            {
                Text = "Delete comment",
                HorizontalOptions = LayoutOptions.Start,
                Padding = new Thickness(15, 5, 5, 5),
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = new Color(0.2, 0.2, 0.2, 1),
                BorderThickness = new Thickness(0),
                BorderColor = Color.White,
                BackgroundColor = Color.White
            };
            // nameof only supplies the path string; the command resolves against whatever binding
            // context the button inherits at runtime.
            deleteButton.SetBinding(SfButton.CommandProperty, nameof(CommentViewModel.DeleteSelectedCommentCommand));

            grid.Children.Add(deleteButton);
            return grid;
        });
    }
}
