/*
 * Holds the markup for one feed entry that shows a status update, bound to a FeedItemViewModel.
 * The top shows the poster's round avatar with a club badge drawn over the same cell, their name,
 * how long ago they posted, and the text. Tapping that header runs the poster's
 * UserClickedCommand, and an options button appears only when CanBeDeleted is true. Below sit the
 * like and comment counts, each opening its own list, followed by Like, Comment and Share actions.
 * Two Like buttons share LikeClickedCommand, and CurrentUserLikes shows exactly one of them: a
 * solid icon in PrimaryCTA once liked, a grey outline otherwise.
 */
using RalteLix.Utilities;
using RalteLix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalteLix.Views
{
    public partial class FeedPage : ContentPage, IHasCollectionView
    {
        /// <summary>
        /// The markup uses resources it does not declare: the styles AvatarRegular,
        /// ClubBadgeAdornerSmall, TimestampStyle, EventText and IconAndTextButton, the icon strings
        /// IconKebabMenu, IconLike, IconComment and IconShare, the colour PrimaryCTA, and the
        /// converter boolInverter. Whatever loads it must make these reachable, or the lookup
        /// fails. Quotes are doubled because this is a verbatim string, where a lone double quote
        /// would end the C# literal. The avatar and badge both span the header grid's two rows, so
        /// the badge sits over the avatar while the name and time stack beside it.
        /// </summary>
        static string CellXaml =
@"
<ContentView xmlns=""http://xamarin.com/schemas/2014/forms""
             xmlns:x=""http://schemas.microsoft.com/winfx/2009/xaml""
             xmlns:d=""http://xamarin.com/schemas/2014/forms/design""
             xmlns:mc=""http://schemas.openxmlformats.org/markup-compatibility/2006""
             xmlns:converters=""clr-namespace:RalteLix.Converters""
             xmlns:utilities=""clr-namespace:RalteLix.Utilities""
             xmlns:viewmodels=""clr-namespace:RalteLix.ViewModels""
             xmlns:partialviewmodels=""clr-namespace:RalteLix.ViewModels.Partials""
             xmlns:syncfusion=""clr-namespace:Syncfusion.XForms.Buttons;assembly=Syncfusion.Buttons.XForms""
             xmlns:sfPopup=""clr-namespace:Syncfusion.XForms.PopupLayout;assembly=Syncfusion.SfPopupLayout.XForms""
             xmlns:ffimageloadingsvg=""clr-namespace:FFImageLoading.Svg.Forms;assembly=FFImageLoading.Svg.Forms""
             xmlns:ffimagetransforms=""clr-namespace:FFImageLoading.Transformations;assembly=FFImageLoading.Transformations""
             xmlns:tlv=""clr-namespace:Sharpnado.TaskLoaderView;assembly=Sharpnado.TaskLoaderView""
             xmlns:lottie=""clr-namespace:Lottie.Forms;assembly=Lottie.Forms""
             xmlns:ios=""clr-namespace:Xamarin.Forms.PlatformConfiguration.iOSSpecific;assembly=Xamarin.Forms.Core""
             xmlns:border=""clr-namespace:Syncfusion.XForms.Border;assembly=Syncfusion.Core.XForms""
             x:DataType=""partialviewmodels:FeedItemViewModel"">

    <StackLayout BackgroundColor=""White"" Spacing=""0"" Margin=""0,10"">
        <Grid>
            <Grid RowSpacing=""20"" Padding=""20,15,20,15"" Grid.Row=""0"">
                <Grid.RowDefinitions>
                    <RowDefinition/>
                    <RowDefinition Height=""auto""/>
                </Grid.RowDefinitions>
                <Grid RowSpacing=""0"" ColumnSpacing=""15"">
                    <Grid.RowDefinitions>
                        <RowDefinition Height=""auto""/>
                        <RowDefinition/>
                    </Grid.RowDefinitions>
                    <Grid.ColumnDefinitions>
                        <ColumnDefinition Width=""auto""/>
                        <ColumnDefinition Width=""*""/>
                        <ColumnDefinition Width=""auto""/>
                    </Grid.ColumnDefinitions>
                    <Grid.GestureRecognizers>
                        <TapGestureRecognizer Command=""{Binding Path=SourceUserVm.UserClickedCommand}""/>
                    </Grid.GestureRecognizers>

                    <ffimageloadingsvg:SvgCachedImage
                            Grid.Column=""0""
                            Grid.Row=""0""
                            Grid.RowSpan=""2""
                            WidthRequest=""40""
                            HeightRequest=""40""
                            Style=""{StaticResource AvatarRegular}""
                            LoadingDelay=""5000""
                            Source=""{Binding Path=SourceUserVm.AvatarSource}""
                            ErrorPlaceholder=""{Binding Path=SourceUserVm.BestFallbackAvatarSource}"">

                        <ffimageloadingsvg:SvgCachedImage.Transformations>
                            <ffimagetransforms:CircleTransformation/>
                        </ffimageloadingsvg:SvgCachedImage.Transformations>
                    </ffimageloadingsvg:SvgCachedImage>

                    <ffimageloadingsvg:SvgCachedImage
                       Grid.Column=""0""
                       Grid.Row=""0""
                       Grid.RowSpan=""2""
                       Style=""{StaticResource ClubBadgeAdornerSmall}""
                       Source=""{Binding SourceUserVm.ClubBadgeUri}"">
                    </ffimageloadingsvg:SvgCachedImage>

                    <Label Grid.Column=""1"" TextColor=""#333333"" Text=""{Binding SourceUserName}"" FontSize=""Small"" FontAttributes=""Bold"" />
                    <Label Grid.Column=""1"" Grid.Row=""1"" LineBreakMode=""NoWrap"" Text=""{Binding TimeAgo}"" Style=""{StaticResource TimestampStyle}""/>
                </Grid>
                <Label Grid.Row=""1"" Style=""{StaticResource EventText}"" Text=""{Binding Content}"" LineHeight=""1.2"" />
            </Grid>
            <Button HorizontalOptions=""End""
                    VerticalOptions=""Start""
                    Text=""{StaticResource IconKebabMenu}"" 
                    Command=""{Binding OptionsClickedCommand}"" 
                    FontFamily=""FA-R"" 
                    FontSize=""16"" 
                    HeightRequest=""50""
                    TextColor=""#333333""
                    Padding=""0""
                    Margin=""0,0,15,0""
                    BackgroundColor=""White"" 
                    WidthRequest=""30""
                    IsVisible=""{Binding CanBeDeleted}""/>
        </Grid>
        <Grid Grid.Row=""1"" Padding=""0,0,0,2"" BackgroundColor=""WhiteSmoke"">
            <Grid HeightRequest=""30"" Padding=""10,0,10,0"" RowSpacing=""0"" BackgroundColor=""White"">
                <syncfusion:SfButton BackgroundColor=""White"" HeightRequest=""30"" Style=""{StaticResource IconAndTextButton}"" Command=""{Binding ViewLikesClickedCommand}"" VerticalOptions=""Center"" HorizontalOptions=""Start"" Padding=""15,0,15,0"">
                    <syncfusion:SfButton.Content>
                        <Label LineBreakMode=""NoWrap"" Text=""{Binding LikeLabel}"" Style=""{StaticResource TimestampStyle}"" VerticalOptions=""Center""/>
                    </syncfusion:SfButton.Content>
                </syncfusion:SfButton>
                <syncfusion:SfButton BackgroundColor=""White"" HeightRequest=""30"" Style=""{StaticResource IconAndTextButton}"" Command=""{Binding CommentClickedCommand}"" VerticalOptions=""Center"" HorizontalOptions=""End"" Padding=""15,0,15,0"">
                    <syncfusion:SfButton.Content>
                        <Label LineBreakMode=""NoWrap"" Text=""{Binding CommentLabel}"" Style=""{StaticResource TimestampStyle}"" VerticalTextAlignment=""Center""/>
                    </syncfusion:SfButton.Content>
                </syncfusion:SfButton>
            </Grid>
        </Grid>

        <Grid Grid.Row=""2"" Padding=""10,0,10,0"" RowSpacing=""0"">
            <syncfusion:SfButton Style=""{StaticResource IconAndTextButton}"" Command=""{Binding LikeClickedCommand}"" HorizontalOptions=""Start"" IsVisible=""{Binding CurrentUserLikes}"">
                <syncfusion:SfButton.Content>
                    <Grid Padding=""15"">
                        <Label LineBreakMode=""NoWrap"" TextColor=""{StaticResource PrimaryCTA}"" FontSize=""14"">
                            <Label.FormattedText>
                                <FormattedString>
                                    <Span FontFamily=""FA-S"" Text=""{StaticResource IconLike}""/>
                                    <Span Text=""  Like""/>
                                </FormattedString>
                            </Label.FormattedText>
                        </Label>
                    </Grid>
                </syncfusion:SfButton.Content>
            </syncfusion:SfButton>
            <syncfusion:SfButton Style=""{StaticResource IconAndTextButton}"" Command=""{Binding LikeClickedCommand}"" HorizontalOptions=""Start"" IsVisible=""{Binding Path=CurrentUserLikes, Converter={StaticResource boolInverter}}"">
                <syncfusion:SfButton.Content>
                    <Grid Padding=""15"">
                        <Label LineBreakMode=""NoWrap"" TextColor=""#7B7B7B"" FontSize=""14"">
                            <Label.FormattedText>
                                <FormattedString>
                                    <Span FontFamily=""FA-R"" Text=""{StaticResource IconLike}""/>
                                    <Span Text=""  Like""/>
                                </FormattedString>
                            </Label.FormattedText>
                        </Label>
                    </Grid>
                </syncfusion:SfButton.Content>
            </syncfusion:SfButton>
            <syncfusion:SfButton Style=""{StaticResource IconAndTextButton}"" Command=""{Binding CommentClickedCommand}"" HorizontalOptions=""Center"">
                <syncfusion:SfButton.Content>
                    <Grid Padding=""15"">
                        <Label LineBreakMode=""NoWrap"" TextColor=""#7B7B7B"" FontSize=""14"">
                            <Label.FormattedText>
                                <FormattedString>
                                    <Span FontFamily=""FA-R"" Text=""{StaticResource IconComment}""/>
                                    <Span Text=""  Comment""/>
                                </FormattedString>
                            </Label.FormattedText>
                        </Label>
                    </Grid>
                </syncfusion:SfButton.Content>
            </syncfusion:SfButton>
            <syncfusion:SfButton Style=""{StaticResource IconAndTextButton}"" Command=""{Binding ShareClickedCommand}"" HorizontalOptions=""End"">
                <syncfusion:SfButton.Content>
                    <Grid Padding=""15"">
                        <Label LineBreakMode=""NoWrap"" TextColor=""#7B7B7B"" FontSize=""14"">
                            <Label.FormattedText>
                                <FormattedString>
                                    <Span FontFamily=""FA-R"" Text=""{StaticResource IconShare}""/>
                                    <Span Text=""  Share""/>
                                </FormattedString>
                            </Label.FormattedText>
                        </Label>
                    </Grid>
                </syncfusion:SfButton.Content>
            </syncfusion:SfButton>
        </Grid>
    </StackLayout>
</ContentView>";
    }
}
