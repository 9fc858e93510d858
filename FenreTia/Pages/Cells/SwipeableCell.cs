/*
 * Defines a list cell made of two stacked layers: a grid of six action buttons anchored at the
 * right edge, and a full-size shadowed box drawn over it. SetupCellUI, called from the
 * constructor, builds both layers and sets View to MainLayout. The button references and
 * BoxAbsoluteLayout are public, so callers can fill the box and switch buttons with EnableButton
 * and DisableButton. OnPannedBoxAbsoluteLayout turns a mostly horizontal pan into a Left or Right
 * direction and passes it, together with BoxAbsoluteLayout, to CellSwipedCommand. All command
 * properties are bindable and default to null.
 */
using FreshMvvm;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Evdelia.Renderers;
using FenreTia.Helpers;
using Xamarin.Forms;

namespace FenreTia.Pages.Cells
{
    /// <summary>
    /// A Custom ViewCell that can be swiped to trigger a swipe event
    /// </summary>
    public class SwipeableCell : ViewCell
    {
        /// <summary>
        /// This is the minimum ratio of horizontal to vertical pan distance for a pan to count as a
        /// swipe, and iOS demands a straighter pan than other platforms. For example, a pan 60
        /// across and 10 down gives 6, which is a swipe on Android but not on iOS.
        /// </summary>
        const double _iOSSwipeRatio = 7.5;
        const double _droidSwipeRatio = 5d;

        /// <summary>
        /// The main layout
        /// </summary>
        public AbsoluteLayout MainLayout { get; set; }

        /// <summary>
        /// The layout containing the box
        /// </summary>
        public AbsoluteLayout BoxAbsoluteLayout { get; set; }

        /// <summary>
        /// The content view representing the cell box
        /// </summary>
        public ExtendedContentView BoxContentView { get; set; }

        /// <summary>
        /// Get the no image placeholder
        /// </summary>
        public string NoImagePlaceholder { get { return "no_image_placeholder.png"; } }

        /// <summary>
        /// Get or set the Whatsapp Button
        /// </summary>
        /// <value>The whatsapp button.</value>
        public Views.Items.ImageButton WhatsappButton { get; set; }

        /// <summary>
        /// Get or set the Map Button
        /// </summary>
        /// <value>The map button.</value>
        public Views.Items.ImageButton MapButton { get; set; }

        /// <summary>
        /// Get or set the Call Button
        /// </summary>
        /// <value>The call button.</value>
        public Views.Items.ImageButton CallButton { get; set; }

        /// <summary>
        /// Get or set the Mail Button
        /// </summary>
        /// <value>The mail button.</value>
        public Views.Items.ImageButton MailButton { get; set; }

        /// <summary>
        /// Get or set the Messenger Button
        /// </summary>
        /// <value>The messenger button.</value>
        public Views.Items.ImageButton MessengerButton { get; set; }

        /// <summary>
        /// Get or set the Share Button
        /// </summary>
        /// <value>The share button.</value>
        public Views.Items.ImageButton ShareButton { get; set; }

        /// <summary>
        /// Bindable command for the Whatsapp action; like every command property in this class, it
        /// defaults to null.
        /// </summary>
        public ICommand WhatsappTapCommand
        {
            get { return  (ICommand)GetValue(WhatsappTapCommandProperty); }
            set { SetValue(WhatsappTapCommandProperty, value); }
        }

        public static readonly BindableProperty WhatsappTapCommandProperty =
            BindableProperty.Create(propertyName: "WhatsappTapCommand",
                                    returnType: typeof(ICommand),
                                    declaringType: typeof(SwipeableCell),
                                    defaultValue: default(ICommand));

        public ICommand MapTapCommand
        {
            get { return  (ICommand)GetValue(MapTapCommandProperty); }
            set { SetValue(MapTapCommandProperty, value); }
        }

        public static readonly BindableProperty MapTapCommandProperty =
            BindableProperty.Create(propertyName: "MapTapCommand",
                                    returnType: typeof(ICommand),
                                    declaringType: typeof(SwipeableCell),
                                    defaultValue: default(ICommand));

        public ICommand CallTapCommand
        {
            get { return  (ICommand)GetValue(CallTapCommandProperty); }
            set { SetValue(CallTapCommandProperty, value); }
        }

        public static readonly BindableProperty CallTapCommandProperty =
            BindableProperty.Create(propertyName: "CallTapCommand",
                                    returnType: typeof(ICommand),
                                    declaringType: typeof(SwipeableCell),
                                    defaultValue: default(ICommand));

        public ICommand MailTapCommand
        {
            get { return  (ICommand)GetValue(MailTapCommandProperty); }
            set { SetValue(MailTapCommandProperty, value); }
        }

        public static readonly BindableProperty MailTapCommandProperty =
            BindableProperty.Create(propertyName: "MailTapCommand",
                                    returnType: typeof(ICommand),
                                    declaringType: typeof(SwipeableCell),
                                    defaultValue: default(ICommand));

        public ICommand MessengerTapCommand
        {
            get { return  (ICommand)GetValue(MessengerTapCommandProperty); }
            set { SetValue(MessengerTapCommandProperty, value); }
        }

        public static readonly BindableProperty MessengerTapCommandProperty =
            BindableProperty.Create(propertyName: "MessengerTapCommand",
                                    returnType: typeof(ICommand),
                                    declaringType: typeof(SwipeableCell),
                                    defaultValue: default(ICommand));

        public ICommand ShareTapCommand
        {
            get { return  (ICommand)GetValue(ShareTapCommandProperty); }
            set { SetValue(ShareTapCommandProperty, value); }
        }

        public static readonly BindableProperty ShareTapCommandProperty =
            BindableProperty.Create(propertyName: "ShareTapCommand",
                                    returnType: typeof(ICommand),
                                    declaringType: typeof(SwipeableCell),
                                    defaultValue: default(ICommand));

        public ICommand DetailsTapCommand
        {
            get { return  (ICommand)GetValue(DetailsTapCommandProperty); }
            set { SetValue(DetailsTapCommandProperty, value); }
        }

        public static readonly BindableProperty DetailsTapCommandProperty =
            BindableProperty.Create(propertyName: "DetailsTapCommand",
                                    returnType: typeof(ICommand),
                                    declaringType: typeof(SwipeableCell),
                                    defaultValue: default(ICommand));

        /// <summary>
        /// Receives a two-element list, with the swipe Direction first and BoxAbsoluteLayout
        /// second, so handlers must unpack it by position.
        /// </summary>
        public ICommand CellSwipedCommand
        {
            get { return (ICommand)GetValue(CellSwipedCommandProperty); }
            set { SetValue(CellSwipedCommandProperty, value); }
        }

        public static readonly BindableProperty CellSwipedCommandProperty =
            BindableProperty.Create(propertyName: "CellSwipedCommand",
                                    returnType: typeof(ICommand),
                                    declaringType: typeof(SwipeableCell),
                                    defaultValue: default(ICommand));

        public ICommand CellPannedCommand
        {
            get { return (ICommand)GetValue(CellPannedCommandProperty); }
            set { SetValue(CellPannedCommandProperty, value); }
        }

        public static readonly BindableProperty CellPannedCommandProperty =
            BindableProperty.Create(propertyName: "CellPannedCommand",
                                    returnType: typeof(ICommand),
                                    declaringType: typeof(SwipeableCell),
                                    defaultValue: default(ICommand));

        /// <summary>
        /// Initializes a new instance of the <see cref="FenreTia.Pages.Cells.SwipeableCell"/> class.
        /// </summary>
        public SwipeableCell()
        {
            SetupCellUI();
        }

        #region Public methods

        /// <summary>
        /// Disables the button and greys its tint; the button must not be null. EnableButton
        /// reverses both and restores the TUColor.Primary tint that every button starts with in
        /// SetupCellUI.
        /// </summary>
        public void DisableButton(Views.Items.ImageButton button)
        {
            button.IsEnabled = false;
            button.SetTintColor(Color.DarkGray);
        }

        public void EnableButton(Views.Items.ImageButton button)
        {
            button.IsEnabled = true;
            button.SetTintColor(TUColor.Primary);
        }

        #endregion

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        #region Private methods

        void SetupCellUI()
        {
            // CornerRadius takes the iOS constant on iOS and the Droid constant on every other
            // platform.
            BoxContentView = new ExtendedContentView { Style = TUConstants.CellStyle,
                CornerRadius = Device.RuntimePlatform == Device.iOS ? TUConstants.CellCornerRadiusIos : TUConstants.CellCornerRadiusDroid };

            // Three Auto rows and two Auto columns hold the six buttons, and the transparent
            // background lets what lies behind show between them.
            var enlargingUIGrid = new Grid { BackgroundColor = Color.Transparent };
            enlargingUIGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            enlargingUIGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            enlargingUIGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            enlargingUIGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            enlargingUIGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            // Each button is built in vertical orientation with its label and image name, then
            // tinted with TUColor.Primary so that it starts in the enabled look.
            WhatsappButton = new Views.Items.ImageButton(Views.Items.ImageButton.ImageButtonOrientation.Vertical, "Whatsapp", "whatsapp");
            WhatsappButton.SetTintColor(TUColor.Primary);

            MapButton = new Views.Items.ImageButton(Views.Items.ImageButton.ImageButtonOrientation.Vertical, "Mappa", "map");
            MapButton.SetTintColor(TUColor.Primary);

            CallButton = new Views.Items.ImageButton(Views.Items.ImageButton.ImageButtonOrientation.Vertical, "Chiama", "call");
            CallButton.SetTintColor(TUColor.Primary);

            MailButton = new Views.Items.ImageButton(Views.Items.ImageButton.ImageButtonOrientation.Vertical, "Mail", "mail");
            MailButton.SetTintColor(TUColor.Primary);

            MessengerButton = new Views.Items.ImageButton(Views.Items.ImageButton.ImageButtonOrientation.Vertical, "Messenger", "messenger");
            MessengerButton.SetTintColor(TUColor.Primary);

            ShareButton = new Views.Items.ImageButton(Views.Items.ImageButton.ImageButtonOrientation.Vertical, "Share", "share");
            ShareButton.SetTintColor(TUColor.Primary);

            // Placement in (column, row): Call and Map in row 0, Messenger and Mail in row 1,
            // Whatsapp and Share in row 2.
            enlargingUIGrid.Children.Add(CallButton, 0, 0);
            enlargingUIGrid.Children.Add(MapButton, 1, 0);
            enlargingUIGrid.Children.Add(MessengerButton, 0, 1);
            enlargingUIGrid.Children.Add(MailButton, 1, 1);
            enlargingUIGrid.Children.Add(WhatsappButton, 0, 2);
            enlargingUIGrid.Children.Add(ShareButton, 1, 2);

            // The black shadow, offset 2 units downward, sets the box visually above the layer
            // beneath it. The radius is larger on platforms other than iOS.
            BoxContentView.Effects.Add(new ShadowEffect
            {
                Radius = Device.RuntimePlatform == Device.iOS ? 10 : 30,
                Color = Color.Black,
                Opacity = 0.75f,
                DistanceX = 0f,
                DistanceY = 2f
            });

            BoxAbsoluteLayout = new AbsoluteLayout();
            // With AbsoluteLayoutFlags.All, the bounds (0,0,1,1) are read as proportions, so the
            // content view fills all of BoxAbsoluteLayout at any cell size.
            AbsoluteLayout.SetLayoutBounds(BoxContentView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(BoxContentView, AbsoluteLayoutFlags.All);
            BoxAbsoluteLayout.Children.Add(BoxContentView);

            MainLayout = new AbsoluteLayout();

            // PositionProportional makes x=1 and y=0.5 proportional, anchoring the grid at the
            // right edge and centering it vertically. Width 150 and height 190 stay absolute
            // units.
            AbsoluteLayout.SetLayoutBounds(enlargingUIGrid, new Rectangle(1, 0.5, 150, 190));
            AbsoluteLayout.SetLayoutFlags(enlargingUIGrid, AbsoluteLayoutFlags.PositionProportional);
            // The button grid is added before the box layer, and AbsoluteLayout draws later
            // children on top, so the full-size box covers the buttons.
            MainLayout.Children.Add(enlargingUIGrid);

            AbsoluteLayout.SetLayoutBounds(BoxAbsoluteLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(BoxAbsoluteLayout, AbsoluteLayoutFlags.All);
            MainLayout.Children.Add(BoxAbsoluteLayout);

            View = MainLayout;
        }

        /// <summary>
        /// Turns a cumulative pan into a swipe only when the horizontal distance is nonzero and at
        /// least swipeRatio times the vertical distance.
        /// </summary>
        void OnPannedBoxAbsoluteLayout(object sender, MR.Gestures.PanEventArgs e)
        {
            var swipeRatio = Device.RuntimePlatform == Device.iOS ? _iOSSwipeRatio : _droidSwipeRatio;

            // A zero horizontal distance stops here, so purely vertical pans never count and the
            // ratio below is never 0/0. When Y is 0 and X is not, the division gives positive
            // infinity, which always passes the check.
            if (!e.TotalDistance.X.Equals(0))
            {
                // Example on iOS: X = -150 and Y = 15 give 10 >= 7.5, so the pan is a Left swipe.
                // X = 90 and Y = 20 give 4.5, so the pan is ignored.
                if (Math.Abs(e.TotalDistance.X) / Math.Abs(e.TotalDistance.Y) >= swipeRatio)
                {
                    MR.Gestures.Direction swipeDirection;
                    // Positive X, a pan toward the right, maps to Right, and negative X maps to
                    // Left.
                    if (e.TotalDistance.X > 0)
                        swipeDirection = MR.Gestures.Direction.Right;
                    else
                        swipeDirection = MR.Gestures.Direction.Left;

                    // CanExecute and Execute each get a newly built list holding the direction and
                    // then BoxAbsoluteLayout. Execute runs only when the command is set and
                    // CanExecute returns true.
                    if (CellSwipedCommand != null && CellSwipedCommand.CanExecute(new System.Collections.Generic.List<Object>{swipeDirection, BoxAbsoluteLayout}))
                        CellSwipedCommand.Execute(new System.Collections.Generic.List<Object>{swipeDirection, BoxAbsoluteLayout});
                }
            }
        }

        #endregion
    }
}
