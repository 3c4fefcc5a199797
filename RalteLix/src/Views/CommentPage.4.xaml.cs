/*
 * Connects the comment page's touch collection view to its view model. Scroll events go to the
 * view model's handler, and a touch effect finds the item under a press. That item becomes the
 * view model's primary node and is flagged as touched until the finger moves, lifts or the touch
 * is cancelled. Pressing index 0 clears the primary node instead.
 */
using System;
using RalteLix.Utilities;
using RalteLix.ViewModels;
using RalteLix.ViewModels.Partials;
using Sharpnado.CollectionView.Touch;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentPage : ContentPage, IHasCollectionView
    {
        public CommentPage ()
        {
            InitializeComponent ();
            
            // BindingContext is cast each time the event fires, so it must be a
            // CommentPageViewModel by then or the cast throws.
            touchCollectionView.ScrolledTo += async (sender, args) => await ((CommentPageViewModel)BindingContext).TouchCollectionView_ScrolledTo(sender, args);
            
            // The touch callback captures this local, so its value carries across touch actions
            // and at most one item is flagged at a time.
            SingleCommentViewModel lastTouchedItem = null;
            
            touchCollectionView.Effects.Add(Effect.Effects.TouchEffect.CreateTouchEffect(
                capture: false,
                onTouch: (a, view, i) =>
                {
                    switch (a)
                    {
                        case Effect.Effects.TouchAction.Pressed:
                            // A press that lands on no item leaves every state unchanged.
                            if (!touchCollectionView.TouchGridLayout.TryGetItemIndex(i.X, i.Y, out var index)) return;
                            
                            if (BindingContext is CommentPageViewModel commentPageViewModel)
                            {
                                // Index 0 only clears the primary node; nothing is flagged and
                                // lastTouchedItem keeps its value.
                                if (index == 0)
                                {
                                    commentPageViewModel.PrimaryNode = null;
                                    break;
                                }
                                
                                // The grid index is used directly on TreeStructure, so pressing
                                // the third item (index 2) selects TreeStructure[2].
                                var comment = commentPageViewModel.TreeStructure[index];
                                commentPageViewModel.PrimaryNode = comment;
                                
                                lastTouchedItem = comment;
                                comment.PrimaryTouch = true;
                            }
                            break;
                        
                        // A drag clears the touch flag, but PrimaryNode still holds the pressed
                        // item.
                        case Effect.Effects.TouchAction.Moved:
                            if (lastTouchedItem != null)
                            {
                                lastTouchedItem.PrimaryTouch = false;
                                lastTouchedItem = null;
                            }
                            break;
                        
                        case Effect.Effects.TouchAction.Released:
                                   
                            if (lastTouchedItem != null)
                            {
                                lastTouchedItem.PrimaryTouch = false;
                                lastTouchedItem = null;
                            }
                            break;

                        case Effect.Effects.TouchAction.Cancelled:
                            if (lastTouchedItem != null)
                            {
                                lastTouchedItem.PrimaryTouch = false;
                                lastTouchedItem = null;
                            }
                            break;
                    }
                }));
        }
    }
}
