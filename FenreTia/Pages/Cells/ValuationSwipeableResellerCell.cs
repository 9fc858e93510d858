/*
 * Shows one reseller as a list cell: a front panel with its logo, name and address sits above a
 * grid of five contact buttons (call, map, Messenger, mail, WhatsApp), and opening the cell slides
 * the panel left to uncover them. A Reseller arrives as the BindingContext and goes to
 * SetReseller, which fills the panel, decides whether the preferred-contact shortcut is shown and
 * enables or disables each button from the reseller's data. Open or closed state follows the
 * SwipedReseller bindable property: whenever it changes, the cell compares it with its own
 * Reseller and opens on a match, otherwise closes. Every tap is forwarded to a bindable ICommand,
 * so the cell carries out no contact action itself.
 */
using System;
using System.Windows.Input;
using FenreTia.Helpers;
using FenreTia.Helpers.Extensions;
using FenreTia.Models;
using Xamarin.Forms;
using ImageButton = FenreTia.Views.Items.ImageButton;

namespace FenreTia.Pages.Cells
{
    /// <summary>
    /// Derives from ViewCell, so what it shows is whatever View holds; the constructor builds the
    /// whole tree through SetupUICell and assigns MainLayout there.
    /// </summary>
    public class ValuationSwipeableResellerCell : ViewCell
    {
        /// <summary>
        /// Within this class, only Open and Close write this flag, so it mirrors the last of those
        /// calls.
        /// </summary>
        public bool IsOpen;
        /// <summary>
        /// Root of the cell: the button grid sits underneath and ValuationResellerCell is stacked
        /// on top of it.
        /// </summary>
        public MR.Gestures.AbsoluteLayout MainLayout { get; set; }
        /// <summary>
        /// Front panel that Open and Close move horizontally to hide or uncover the buttons.
        /// </summary>
        public ValuationResellerCell ValuationResellerCell { get; set; }
        /// <summary>
        /// The five buttons are created once in SetupUICell and then enabled or disabled by each
        /// SetReseller call.
        /// </summary>
        public ImageButton WhatsappButton { get; set; }
        public ImageButton MapButton { get; set; }
        public ImageButton CallButton { get; set; }
        public ImageButton MailButton { get; set; }
        public ImageButton MessengerButton { get; set; }


        /// <summary>
        /// Command to call when the cell is tapped
        /// </summary>
        public ICommand TapOnResellerCellCommand { 
            get
            {
                return (ICommand)GetValue(TapOnResellerCellCommandProperty);
            }
            set
            {
                SetValue(TapOnResellerCellCommandProperty, value);
            }
        }

        /// <summary>
        /// Command to call when the whastapp button is tapped or whatsapp contact presse.
        /// invoked with arguments:
        /// - Reseller
        /// - true, if preferredContactMethod is Whatsapp.
        /// - false, otherwise
        /// </summary>
        public ICommand WhatsappTapCommand
        {
            // Reads WhastappTapCommandProperty, whose registered name differs in spelling from
            // this property's name.
            get
            {
                return (ICommand)GetValue(WhastappTapCommandProperty);
            }
            set
            {
                SetValue(WhastappTapCommandProperty, value);
            }
        }

        /// <summary>
        /// Command to call when the button for launch the maps app is tapped.
        /// </summary>
        public ICommand MapTapCommand
        {
            get
            {
                return (ICommand)GetValue(MapTapCommandProperty);
            }
            set
            {
                SetValue(MapTapCommandProperty, value);
            }
        }

        /// <summary>
        /// Command to call when the button for launch a "tel:" intent is tapped or phone contact pressed
        /// invoked with arguments:
        /// - Reseller
        /// - true, if preferredContactMethod is phone
        /// - false, otherwise
        /// </summary>
        public ICommand CallTapCommand
        {
            get
            {
                return (ICommand)GetValue(CallTapCommandProperty);
            }
            set
            {
                SetValue(CallTapCommandProperty, value);
            }
        }

        /// <summary>
        /// Command to call when the button for launch a "mailto:" intent is tapped
        /// </summary>
        public ICommand MailTapCommand
        {
            get
            {
                return (ICommand)GetValue(MailTapCommandProperty);
            }
            set
            {
                SetValue(MailTapCommandProperty, value);
            }
        }

        /// <summary>
        /// Command to call when the messenger button is presse or messenger contact method pressed
        /// invoked with arguments:
        /// - Reseller
        /// - true, if preferredContactMethod is Messenger.
        /// - false, otherwise
        /// </summary>
        public ICommand MessengerTapCommand
        {
            get
            {
                return (ICommand)GetValue(MessengerTapCommandProperty);
            }
            set
            {
                SetValue(MessengerTapCommandProperty, value);
            }
        }

        /// <summary>
        /// Unlike the other commands, this one receives the cell itself, not the Reseller, when the
        /// slide handle is tapped; the cell does not open or close on that tap by itself.
        /// </summary>
        public ICommand CellSwipedCommand
        {
            get
            {
                return (ICommand)GetValue(CellSwipedCommandProperty);
            }
            set
            {
                SetValue(CellSwipedCommandProperty, value);
            }
        }

        /// <summary>
        /// Assigned by SetReseller. The tap handlers built in SetupUICell read this property when
        /// the tap happens, so they act on the most recently bound reseller.
        /// </summary>
        public Reseller Reseller { get; set; }

        /// <summary>
        /// SetReseller relies on the controls built here, so they must exist before any
        /// BindingContext is applied.
        /// </summary>
        public ValuationSwipeableResellerCell()
        {         
            SetupUICell();
        }

        /// <summary>
        /// With silent left true, only the visuals and IsOpen change and SwipedReseller is not
        /// touched.
        /// </summary>
        public void Open(bool animated = true, bool silent = true)
        {
            // 150 ms when animated; otherwise 1 ms, so the same TranslateTo and RotateTo calls
            // finish almost at once.
            uint animationTime = (uint) (animated ? 150 : 1);
            //translate the left to the right with animation 
            ValuationResellerCell.TranslateTo(-150, 0, animationTime, Easing.CubicOut);

            //spin our nice little arrows!
            ValuationResellerCell.SlideCellImage.RotateTo(0, animationTime, Easing.CubicOut);

            //the cell has opened
            IsOpen = true;

            //update the cell swiped attribute
            if (!silent)
            {
                // Writing the property raises OnPropertyChanged if the value changed, which reruns
                // updateSwipedStatus and calls Open again with the default animated, silent
                // settings.
                SetValue(SwipedResellerProperty, Reseller);
            }
        }

        /// <summary>
        /// Mirror of Open: the panel goes back to x = 0 and the arrow image turns to 180 degrees.
        /// </summary>
        public void Close(bool animated = true, bool silent = true)
        {
            uint animationTime = (uint)(animated ? 150 : 1);
            //translate the right to the left with animation 
            ValuationResellerCell.TranslateTo(0, 0, animationTime, Easing.CubicOut);

            //spin our little icon again
            ValuationResellerCell.SlideCellImage.RotateTo(180, animationTime, Easing.CubicOut);

            //to close
            IsOpen = false;

            //update the cell swiped attribute
            if (!silent)
            {
                // Null means no reseller is swiped, so any cell whose Reseller is not null closes
                // once it sees the change.
                SetValue(SwipedResellerProperty, null);
            }
        }

        /// <summary>
        /// Fills the panel and the buttons from one reseller and then snaps the open state to match
        /// SwipedReseller without animation.
        /// </summary>
        public void SetReseller(Reseller reseller)
        {
            Reseller = reseller;
            // Clearing the source first means a reseller without LogoUrl shows no logo, rather
            // than keeping the logo from an earlier call.
            ValuationResellerCell.ImageView.Source = null;
            ValuationResellerCell.ImageView.LoadingPlaceholder = ImageSource.FromResource("FenreTia.Resources.loading_tu.gif");
            if (Reseller.LogoUrl != null)
            {
                ValuationResellerCell.ImageView.Source = Reseller.LogoUrl;
            }

            //show the badge to external reseller
            if(!string.IsNullOrEmpty(Reseller.ValutatoreSpecificoUrl) && Helpers.TUUtils.IsValidUri(Reseller.ValutatoreSpecificoUrl))
            {
                ValuationResellerCell.ResellerBadge.IsVisible = true;
            }
            else
            {
                ValuationResellerCell.ResellerBadge.IsVisible = false;
            }

            // Sign must not be null, since ToUpper on null throws. The description holds
            // RagioneSociale, then AddressFull on a second line.
            ValuationResellerCell.DescriptionTitleLabel.Text = Reseller.Sign.ToUpper();
            ValuationResellerCell.DescriptionLabel.Text = Reseller.RagioneSociale + "\n" + Reseller.AddressFull;

            // set the preferred contact method (if any). 
            var tapGestureRecognizer = new TapGestureRecognizer();
            // The shortcut shows only when the reseller's flag is active and the helper judges the
            // current local time to be within working time; otherwise the wrapper is hidden.
            if (reseller.PreferredContactMethodIsActive && DateTimeExtension.IsInWorkingDateTime(DateTime.Now))
            {
                ValuationResellerCell.ContactMethodWrapper.IsVisible = true;

                switch (reseller.PreferredContactMethod)
                {
                    // Each contact case sets its icon and a handler that passes {reseller, true}:
                    // true because this shortcut is by definition the preferred method. The
                    // handlers capture the reseller parameter, not the Reseller property.
                    case Reseller.ContactMethod.PHONE:
                        ValuationResellerCell.ContactMethodImage.Source = "call_big";
                        ValuationResellerCell.ContactMethodImage.TintColor = reseller.PreferredContactMethodIsActive ? TUColor.Primary : Color.DarkGray;
                        // Phone and Messenger icons get vertical padding of half
                        // TUConstants.Padding; the WhatsApp case below uses zero padding and a
                        // transparent tint.
                        ValuationResellerCell.ContactMethodWrapper.Padding = new Thickness(0, Helpers.TUConstants.Padding / 2);
                        tapGestureRecognizer.Tapped += delegate (object sender, EventArgs e) {
                            if (CallTapCommand != null && CallTapCommand.CanExecute(new System.Collections.Generic.List<object> { reseller, true }))
                            {
                                CallTapCommand.Execute(new System.Collections.Generic.List<object> { reseller, true});
                            }
                        };
                        break;

                    case Reseller.ContactMethod.MESSENGER:
                        ValuationResellerCell.ContactMethodImage.Source = "messenger_big";
                        ValuationResellerCell.ContactMethodImage.TintColor = reseller.PreferredContactMethodIsActive ? TUColor.Primary : Color.DarkGray;
                        ValuationResellerCell.ContactMethodWrapper.Padding = new Thickness(0, Helpers.TUConstants.Padding / 2);
                        tapGestureRecognizer.Tapped += delegate (object sender, EventArgs e) {
                            if (MessengerTapCommand != null && MessengerTapCommand.CanExecute(new System.Collections.Generic.List<object> { reseller, true }))
                            {
                                MessengerTapCommand.Execute(new System.Collections.Generic.List<object> { reseller, true });
                            }
                        };
                        break;

                    case Reseller.ContactMethod.WHATSAPP:
                        ValuationResellerCell.ContactMethodImage.Source = "whatsapp_std";
                        ValuationResellerCell.ContactMethodImage.TintColor = Color.Transparent;

                        ValuationResellerCell.ContactMethodWrapper.Padding = 0;
                        tapGestureRecognizer.Tapped += delegate (object sender, EventArgs e) {
                            if (WhatsappTapCommand != null && WhatsappTapCommand.CanExecute(new System.Collections.Generic.List<object> { reseller, true }))
                            {
                                WhatsappTapCommand.Execute(new System.Collections.Generic.List<object> { reseller, true });
                            }
                        };
                        break;

                    // NONE clears the icon and adds no handler, so the recognizer attached below
                    // does nothing, although the wrapper stays visible.
                    case Reseller.ContactMethod.NONE:
                        ValuationResellerCell.ContactMethodImage.Source = "";
                        ValuationResellerCell.ContactMethodImage.TintColor = Color.Transparent;
                        break;

                }

                // Clearing before adding leaves exactly one recognizer, so handlers from an
                // earlier reseller do not pile up and fire together.
                ValuationResellerCell.ContactMethodWrapper.GestureRecognizers.Clear();
                ValuationResellerCell.ContactMethodWrapper.GestureRecognizers.Add(tapGestureRecognizer);

            }else
            {
                // Recognizers from an earlier binding stay attached here; they are replaced the
                // next time the shortcut is shown.
                ValuationResellerCell.ContactMethodWrapper.IsVisible = false;
            }

            #region SwipedMiniButtons
            // disable the visibility of buttons if some of data due the creation of the Reseller is null.
            if (string.IsNullOrEmpty(reseller.WhatsappNumber))          DisableButton(WhatsappButton);
            else                                                        EnableButton(WhatsappButton);

            // Coordinates are compared as strings, so Latitude "0" disables the map button but
            // "0.0" does not; the address must also be non-empty.
            if (string.IsNullOrEmpty(Reseller.AddressFull) || string.IsNullOrEmpty(Reseller.Latitude) || Reseller.Latitude == "0" || string.IsNullOrEmpty(Reseller.Longitude) || Reseller.Longitude == "0")
                                                                        DisableButton(MapButton);
            else                                                        EnableButton(MapButton);

            // The number is checked by building a URI, for example Phone "123" becomes "tel:123",
            // and passing it to IsValidUri.
            if (string.IsNullOrEmpty(Reseller.Phone) || !Helpers.TUUtils.IsValidUri("tel:" + Reseller.Phone))
                                                                        DisableButton(CallButton);
            else                                                        EnableButton(CallButton);

            // Same check as the phone button, with the "mailto:" prefix added to Email.
            if (string.IsNullOrEmpty(Reseller.Email) || !Helpers.TUUtils.IsValidUri("mailto:" + Reseller.Email))
                                                                        DisableButton(MailButton);
            else                                                        EnableButton(MailButton);

            // Unlike phone and mail, the Messenger link is validated as it stands, with no prefix.
            if (string.IsNullOrEmpty(Reseller.MessengerLink) || !Helpers.TUUtils.IsValidUri(Reseller.MessengerLink))
                                                                        DisableButton(MessengerButton);
            else                                                        EnableButton(MessengerButton);
            #endregion

            // Without animation, so a rebound cell appears at once in the state that
            // SwipedReseller calls for.
            updateSwipedStatus(false);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Only a Reseller context reaches SetReseller; null or any other type leaves the
            // previously shown content in place.
            if (BindingContext != null && BindingContext is Reseller)
            {
                SetReseller((Reseller)BindingContext);                
            }

        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // The literal must match the name SwipedResellerProperty was registered with; changes
            // to other properties do not move the panel.
            if (propertyName == "SwipedReseller")
            {
                updateSwipedStatus();
            }
        }

        /// <summary>
        /// Both the enabled state and the tint change, so a disabled button also looks different;
        /// EnableButton restores the primary tint.
        /// </summary>
        private void DisableButton(ImageButton button)
        {
            button.IsEnabled = false;
            button.SetTintColor(Color.DarkGray);
        }

        private void EnableButton(ImageButton button)
        {
            button.IsEnabled = true;
            button.SetTintColor(TUColor.Primary);
        }

        /// <summary>
        /// Open or close the valuation cell, doing a animation if required.
        /// </summary>
        /// <param name="animated">true, for animate the open/close. Default is true.</param>
        private void updateSwipedStatus(bool animated = true)
        {
            // The stored value is compared with this cell's Reseller using ==. Calls from property
            // changes animate by default, while SetReseller passes false.
            if ((Reseller)GetValue(SwipedResellerProperty) == Reseller)
            {
                Open(animated);
            }
            else
            {
                Close(animated);
            }
        }

       
        /// <summary>
        /// Builds the view tree, attaches every tap handler and finally assigns View; it runs once,
        /// from the constructor.
        /// </summary>
        private void SetupUICell()
        {
            ValuationResellerCell = new ValuationResellerCell();

            //Add tap Gesture
            var swipeGestureRecognizer = new TapGestureRecognizer();
            // Tapping the slide handle only forwards the cell to CellSwipedCommand, and only when
            // that command is bound and CanExecute returns true.
            swipeGestureRecognizer.Tapped += delegate
            {
                if (CellSwipedCommand != null && CellSwipedCommand.CanExecute(this))
                {
                    CellSwipedCommand.Execute(this);
                }
            };

            ValuationResellerCell.SlideCellWrapper.GestureRecognizers.Add(swipeGestureRecognizer);

            //Create the buttons layout
            var gridButtons = new Grid
            {
                BackgroundColor = Color.Transparent
            };
            // Three auto-sized rows by two auto-sized columns give six slots for five buttons.
            gridButtons.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            gridButtons.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            gridButtons.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            gridButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            gridButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });


            // Every button starts with the primary tint; SetReseller later overrides the tint
            // together with the enabled state.
            WhatsappButton = new ImageButton(ImageButton.ImageButtonOrientation.Vertical, "Whatsapp", "whatsapp");
            WhatsappButton.SetTintColor(TUColor.Primary);

            MapButton = new ImageButton(ImageButton.ImageButtonOrientation.Vertical, "Mappa", "map");
            MapButton.SetTintColor(TUColor.Primary);

            CallButton = new ImageButton(ImageButton.ImageButtonOrientation.Vertical, "Chiama", "call");
            CallButton.SetTintColor(TUColor.Primary);

            MailButton = new ImageButton(ImageButton.ImageButtonOrientation.Vertical, "Mail", "mail");
            MailButton.SetTintColor(TUColor.Primary);

            MessengerButton = new ImageButton(ImageButton.ImageButtonOrientation.Vertical, "Messenger", "messenger");
            MessengerButton.SetTintColor(TUColor.Primary);

            // Children.Add takes column then row: Call and Map on the top row, Messenger and Mail
            // in the middle, and WhatsApp alone at bottom left.
            gridButtons.Children.Add(CallButton, 0, 0);
            gridButtons.Children.Add(MapButton, 1, 0);
            gridButtons.Children.Add(MessengerButton, 0, 1);
            gridButtons.Children.Add(MailButton, 1, 1);
            gridButtons.Children.Add(WhatsappButton, 0, 2);

            MainLayout = new MR.Gestures.AbsoluteLayout();
            // PositionProportional makes x = 1 pin the grid to the right edge and y = .5 centre it
            // vertically, while 150 by 190 stay absolute sizes.
            AbsoluteLayout.SetLayoutBounds(gridButtons, new Rectangle(1, .5, 150, 190));
            AbsoluteLayout.SetLayoutFlags(gridButtons, AbsoluteLayoutFlags.PositionProportional);
            MainLayout.Children.Add(gridButtons);

            // The panel fills the whole layout, and because it is added after the grid it is drawn
            // above it, hiding the buttons until Open shifts it.
            AbsoluteLayout.SetLayoutBounds(ValuationResellerCell, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(ValuationResellerCell, AbsoluteLayoutFlags.All);
            MainLayout.Children.Add(ValuationResellerCell);

            //Apply command to buttons
            var tapGestureRecognizerWs = new TapGestureRecognizer();
            tapGestureRecognizerWs.Tapped += delegate
            {
                // WhatsApp, Call and Messenger receive {Reseller, whether the preferred method is
                // that channel}. For example, with WHATSAPP preferred, this button sends
                // {Reseller, true}, while CallButton sends {Reseller, false}.
                if (WhatsappTapCommand != null && WhatsappTapCommand.CanExecute(new System.Collections.Generic.List<object> { Reseller, Reseller.PreferredContactMethod.Equals(Reseller.ContactMethod.WHATSAPP) }))
                {
                    WhatsappTapCommand.Execute(new System.Collections.Generic.List<object> { Reseller, Reseller.PreferredContactMethod.Equals(Reseller.ContactMethod.WHATSAPP) });
                }
            };
            WhatsappButton.GestureRecognizers.Add(tapGestureRecognizerWs);

            var tapGestureRecognizerMap = new TapGestureRecognizer();
            tapGestureRecognizerMap.Tapped += delegate
            {
                // The map button goes through ExecuteMapCommand, which passes the Reseller alone.
                ExecuteMapCommand();
            };
            MapButton.GestureRecognizers.Add(tapGestureRecognizerMap);

            var tapGestureRecognizerCalls = new TapGestureRecognizer();
            tapGestureRecognizerCalls.Tapped += delegate
            {
                if (CallTapCommand != null && CallTapCommand.CanExecute(new System.Collections.Generic.List<object> { Reseller, Reseller.PreferredContactMethod.Equals(Reseller.ContactMethod.PHONE) }))
                {
                    CallTapCommand.Execute(new System.Collections.Generic.List<object> { Reseller, Reseller.PreferredContactMethod.Equals(Reseller.ContactMethod.PHONE) });
                }
            };
            CallButton.GestureRecognizers.Add(tapGestureRecognizerCalls);

            var tapGestureRecognizerMail = new TapGestureRecognizer();
            tapGestureRecognizerMail.Tapped += delegate
            {
                // Mail passes the Reseller alone, not the two-item list the other contact commands
                // receive.
                if (MailTapCommand != null && MailTapCommand.CanExecute(Reseller))
                {
                    MailTapCommand.Execute(Reseller);
                }
            };
            MailButton.GestureRecognizers.Add(tapGestureRecognizerMail);

            var tapGestureRecognizerMessenger = new TapGestureRecognizer();
            tapGestureRecognizerMessenger.Tapped += delegate
            {
                if (MessengerTapCommand != null && MessengerTapCommand.CanExecute(new System.Collections.Generic.List<object> { Reseller, Reseller.PreferredContactMethod.Equals(Reseller.ContactMethod.MESSENGER) }))
                {
                    MessengerTapCommand.Execute(new System.Collections.Generic.List<object> { Reseller, Reseller.PreferredContactMethod.Equals(Reseller.ContactMethod.MESSENGER) });
                }
            };
            MessengerButton.GestureRecognizers.Add(tapGestureRecognizerMessenger);

            var tapGestureRecognizerResellerCell = new TapGestureRecognizer();
            // A tap anywhere on the front panel goes to TapOnResellerCellCommand with the current
            // Reseller.
            tapGestureRecognizerResellerCell.Tapped += delegate
            {
                if (TapOnResellerCellCommand != null && TapOnResellerCellCommand.CanExecute(Reseller))
                {
                    TapOnResellerCellCommand.Execute(Reseller);
                }
            };
            ValuationResellerCell.GestureRecognizers.Add(tapGestureRecognizerResellerCell);

            //Add the rootLayout View
            View = MainLayout;
        }

        private void ExecuteMapCommand()
        {
            // Skipped when no command is bound or CanExecute returns false for this Reseller.
            if (MapTapCommand != null && MapTapCommand.CanExecute(Reseller))
            {
                MapTapCommand.Execute(Reseller);
            }
        }

        /// <summary>
        /// Every command property defaults to null and is OneWay; an unbound command makes its taps
        /// do nothing, because each handler checks for null first.
        /// </summary>
        public static readonly BindableProperty TapOnResellerCellCommandProperty =
           BindableProperty.Create(nameof(TapOnResellerCellCommand), typeof(ICommand),
               typeof(ValuationSwipeableResellerCell), null, BindingMode.OneWay);

        /// <summary>
        /// Registered as "WhastappTapCommand", and that spelling is the name carried by change
        /// notifications and used for name-based lookups, not WhatsappTapCommand.
        /// </summary>
        public static readonly BindableProperty WhastappTapCommandProperty =
            BindableProperty.Create("WhastappTapCommand", typeof(ICommand),
                typeof(ValuationSwipeableResellerCell), null, BindingMode.OneWay);
        public static readonly BindableProperty MapTapCommandProperty =
            BindableProperty.Create(nameof(MapTapCommand), typeof(ICommand),
                typeof(ValuationSwipeableResellerCell), null, BindingMode.OneWay);
        public static readonly BindableProperty CallTapCommandProperty =
            BindableProperty.Create(nameof(CallTapCommand), typeof(ICommand),
                typeof(ValuationSwipeableResellerCell), null, BindingMode.OneWay);
        public static readonly BindableProperty MailTapCommandProperty =
            BindableProperty.Create(nameof(MailTapCommand), typeof(ICommand),
                typeof(ValuationSwipeableResellerCell), null, BindingMode.OneWay);
        public static readonly BindableProperty MessengerTapCommandProperty =
            BindableProperty.Create(nameof(MessengerTapCommand), typeof(ICommand),
                typeof(ValuationSwipeableResellerCell), null, BindingMode.OneWay);
        public static readonly BindableProperty CellSwipedCommandProperty =
            BindableProperty.Create(nameof(CellSwipedCommand), typeof(ICommand),
                typeof(ValuationSwipeableResellerCell), null, BindingMode.OneWay);
        /// <summary>
        /// Has no CLR wrapper and is read and written only through GetValue and SetValue; the
        /// default null means no cell is open, and any change reaches updateSwipedStatus through
        /// OnPropertyChanged.
        /// </summary>
        public static readonly BindableProperty SwipedResellerProperty =
           BindableProperty.Create("SwipedReseller", typeof(Reseller), typeof(ValuationSwipeableResellerCell), null, BindingMode.OneWay);
    }
}
