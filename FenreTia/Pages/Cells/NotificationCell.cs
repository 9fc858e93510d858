/*
 * Builds a list cell that shows one notification's search filter, a badge with its product count,
 * a delete icon and a trailing arrow, and forwards taps to two bindable commands. The constructor
 * builds a fixed grid once. OnBindingContextChanged then copies each bound Notification into the
 * label and the badge and keeps it in the Notification property. Both tap handlers read their
 * command and the stored Notification at tap time, so they act on whichever item was bound last.
 */
using System;
using System.Windows.Input;
using Evdelia.Renderers;
using FenreTia.Helpers;
using FenreTia.Models;
using FenreTia.Views.Items;
using Xamarin.Forms;

namespace FenreTia.Pages.Cells
{
    /// <summary>
    /// Cell containing the notification info
    /// </summary>
    public class NotificationCell : ViewCell
    {
        #region Bindable properties

        /// <summary>
        /// Invoked with the bound Notification when the row grid is tapped. It is null by default,
        /// and while it is null a tap does nothing.
        /// </summary>
        public ICommand CellTapCommand
        {
            get { return (ICommand)GetValue(CellTapCommandProperty); }
            set { SetValue(CellTapCommandProperty, value); }
        }

        public static readonly BindableProperty CellTapCommandProperty =
            BindableProperty.Create(propertyName: "CellTapCommand",
                                    returnType: typeof(ICommand),
                                    declaringType: typeof(NotificationCell),
                                    defaultValue: default(ICommand));

        /// <summary>
        /// Invoked with the bound Notification from the delete icon's own tap recognizer. Like
        /// CellTapCommand, it is skipped when null or when CanExecute returns false.
        /// </summary>
        public ICommand DeleteTapCommand
        {
            get { return (ICommand)GetValue(DeleteTapCommandProperty); }
            set { SetValue(DeleteTapCommandProperty, value); }
        }

        public static readonly BindableProperty DeleteTapCommandProperty =
            BindableProperty.Create(propertyName: "DeleteTapCommand",
                                    returnType: typeof(ICommand),
                                    declaringType: typeof(NotificationCell),
                                    defaultValue: default(ICommand));

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the search filter label.
        /// </summary>
        /// <value>The search filter label.</value>
        Label SearchFilterLabel { get; set; }
        /// <summary>
        /// Gets or sets the badge layout.
        /// </summary>
        /// <value>The badge layout.</value>
        BadgeLayout BadgeLayout { get; set; }
        /// <summary>
        /// Gets or sets the notification.
        /// </summary>
        /// <value>The notification.</value>
        public Notification Notification { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Initializes a new instance of the <see cref="FenreTia.Pages.Cells.NotificationCell"/> class.
        /// </summary>
        public NotificationCell()
        {
            // The platform check takes the iOS semibold family on iOS and the Android family on
            // every other platform.
            SearchFilterLabel = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = Device.RuntimePlatform == Device.iOS ? TUFonts.IOSSemiBold : TUFonts.AndroidSemiBold,
                FontSize = TUFonts.BigFontSize,
                TextColor = TUColor.Primary
            };

            BadgeLayout = new BadgeLayout();

            // Row 0 sizes to its content, and row 1 has a fixed height of TUConstants.Padding to
            // hold the separator. Of the four columns, the label column (Star) takes all remaining
            // width, and the three Auto columns shrink to the delete icon, the badge and the
            // arrow.
            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = TUConstants.Padding,
                Padding = new Thickness(0, TUConstants.Padding, 0, 0),
                RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) },
                        new RowDefinition { Height = new GridLength (TUConstants.Padding) }
                    },

                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Auto) },
                        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Auto) },
                        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Auto) }
                    }
            };

            grid.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                    {
                        // Notification stays null until a Notification context is bound, so
                        // CanExecute and Execute can receive null for a tap made before binding.
                        if (CellTapCommand != null && CellTapCommand.CanExecute(Notification))
                            CellTapCommand.Execute(Notification);
                    }),
                NumberOfTapsRequired = 1
            });

            // VerticalOptions End puts the 1-unit-high BoxView at the bottom of row 1, drawing a
            // separator under each row.
            var lineLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                Children =
                    {
                        new BoxView { Color = TUColor.TextColor, HeightRequest = 1 }
                    }
            };

            var deleteImage = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                Source = ImageSource.FromFile("delete")
            };
            deleteImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command =  new Command(() =>
                    {
                        if (DeleteTapCommand != null && DeleteTapCommand.CanExecute(Notification))
                            DeleteTapCommand.Execute(Notification);
                    })
            });

            // Children go into (column, row) slots: the icon in column 0, the label in 1, the
            // badge wrapped in a centering StackLayout in 2, and the arrow in 3.
            grid.Children.Add(deleteImage, 0, 0);
            grid.Children.Add(SearchFilterLabel, 1, 0);
            grid.Children.Add(new StackLayout { VerticalOptions = LayoutOptions.Center, Children = { BadgeLayout } }, 2, 0);
            grid.Children.Add(new Image { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Source = ImageSource.FromFile("arrow") }, 3, 0);
            grid.Children.Add(lineLayout, 0, 1);
            // Spanning all four columns makes the separator run the full width of the row.
            Grid.SetColumnSpan(lineLayout, 4);
            View = grid;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A null context or one of another type leaves Notification, the label text and the
            // badge as they were.
            if (BindingContext != null && BindingContext is Notification)
            {
                Notification = (Notification)BindingContext;
                // ToUpper is called directly, so SearchFilter must be non-null; a filter of
                // "shoes" is shown as "SHOES".
                SearchFilterLabel.Text = Notification.SearchFilter.ToUpper();
                BadgeLayout.BadgeNumber = Notification.ProductsCounter;
                // A counter of 0 or below hides the badge; a counter of 3 sets its number to 3 and
                // shows it.
                BadgeLayout.IsVisible = Notification.ProductsCounter > 0;
            }
        }
        #endregion
    }
}
