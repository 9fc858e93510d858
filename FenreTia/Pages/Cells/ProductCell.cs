/*
 * Shows one product in a swipeable list cell: its name, price, image, an optional badge, the
 * reseller's logo and city, a description, and contact actions. SetupCellUI builds the whole view
 * tree once in the constructor and routes every tap to a command; OnBindingContextChanged refills
 * the views whenever a different Product is bound, so a reused cell never shows stale data. Open
 * and Close slide the box sideways and turn the arrow, and the SwipedProduct bindable property
 * holds the product currently swiped open; each cell compares it with its own Product and opens or
 * closes to match. Taps on the box or arrow also remove the product's id from the data service's
 * ProductsIds, which hides the new badge.
 */
using System.Runtime.CompilerServices;
using Plugin.FirebasePushNotification;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evdelia.Renderers;
using Xamarin.Forms;
using FenreTia.Helpers;
using Newtonsoft.Json;
using System.IO;
using FenreTia.Helpers.Extensions;
using FenreTia.Models;
using FenreTia.Renderers;
using FenreTia.Services;
using FFImageLoading.Forms;
namespace FenreTia.Pages.Cells
{
    public class ProductCell : SwipeableCell
    {
        /// <summary>
        /// Set as soon as Open or Close is called, before the slide animation has finished.
        /// </summary>
        public bool IsOpen;
        /// <summary>
        /// Holds the product whose cell is open. Its default is null, meaning no cell is open;
        /// writing it raises OnPropertyChanged in this cell, which calls updateSwipedStatus.
        /// </summary>
        public static readonly BindableProperty SwipedProductProperty = BindableProperty.Create("SwipedProduct", typeof(Product), typeof(ProductCell), null, BindingMode.OneWay);
        Grid BoxGridLayout { get; set; }

        Label ExtendedNameLabel { get; set; }
        CachedImage ImageView { get; set; }
        Image BadgeCuImageView { get; set; }
        CachedImage ShopLogoImageView { get; set; }
        Label ShopCityLabel { get; set; }
        ExtendedLabel DescriptionLabel { get; set; }
        Label SalePriceLabel { get; set; }
        Label SelledByLabel { get; set; }

        Image BadgeNew { get; set; }
        ExtendedContentView ContactMethodWrapper { get; set; }

        /// <summary>
        /// Arrow on the right of the description row, rotated 180 degrees while closed and 0 while
        /// open.
        /// </summary>
        public CrossPlatformTintedImage.TintedImage SlideCellImage { get; set; }
        public CrossPlatformTintedImage.TintedImage ContactMethodImage { get; set; }
        public Product Product
        {
            get;
            set;
        }
        /// <summary>
        /// Product shown at the previous binding change; OnBindingContextChanged compares against
        /// it with != to skip refilling views when the same product is bound again.
        /// </summary>
        public Product lastProduct
        {
            get;
            set;
        }

        public ProductCell()
        {
            SetupCellUI();
        }

        /// <summary>
        /// Moves the box to x = -150 and turns the arrow to 0 degrees. With silent true, only this
        /// cell changes; with silent false, Product is also written into SwipedProductProperty so
        /// that other bound cells can react.
        /// </summary>
        public void Open(bool animated = true, bool silent = true)
        {

            // Durations are milliseconds: 150 animates, and 1 jumps almost at once to the end
            // position, as used when a recycled cell is rebound.
            uint duration = animated ? 150u : 1u;
            BoxAbsoluteLayout.TranslateTo(-150, 0, duration, Easing.CubicOut);
            SlideCellImage.RotateTo(0, duration, Easing.CubicOut);
            IsOpen = true;
            if (!silent)
            {
                SetValue(SwipedProductProperty, Product);
            }
        }

        /// <summary>
        /// Mirror of Open: the box goes back to x = 0 and the arrow to 180 degrees. A non-silent
        /// close clears SwipedProduct to null so that no cell counts as open.
        /// </summary>
        public void Close(bool animated = true, bool silent = true)
        {
            uint duration = animated ? 150u : 1u;

            BoxAbsoluteLayout.TranslateTo(0, 0, duration, Easing.CubicOut);
            SlideCellImage.RotateTo(180, duration, Easing.CubicOut);
            IsOpen = false;
            if (!silent)
            {
                SetValue(SwipedProductProperty, null);
            }
        }

        /// <summary>
        /// Reads the data service on every call because BadgeNew depends on its ProductsIds. A
        /// binding context that is null or not a Product is ignored, and the previous Product stays
        /// in place.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var dataservice = FreshMvvm.FreshIOC.Container.Resolve<IDataServices>();
            if (BindingContext != null && BindingContext is Product)
            {
                Product = (Product)BindingContext;
                // Views are refilled only for a product other than the last one, so rebinding the
                // same product keeps loaded images and the current swipe position.
                if (lastProduct == null || lastProduct != Product)
                {
	                ExtendedNameLabel.Text = Product.ExtendedName.ToUpper();
	                // The old source is cleared first, so a recycled cell shows the loading
	                // placeholder instead of the previous product's image while the new one loads;
	                // a null ImageUrl leaves only the placeholder.
	                ImageView.Source = null;
	                ImageView.LoadingPlaceholder = ImageSource.FromResource("FenreTia.Resources.loading_tu.gif", (Assembly)null);
	                if (Product.ImageUrl != null)
	                {
	                    ImageView.Source = Product.ImageUrl;
	                }
					// The badge resource name is built from a prefix, for example BadgeCu "A"
					// gives "badge_cu_A"; an empty or null value removes the badge image.
					if (String.IsNullOrEmpty(Product.BadgeCu))
					{
						BadgeCuImageView.Source = null;
					}
					else
					{
						BadgeCuImageView.Source = "badge_cu_"+Product.BadgeCu;
					}

	                // Shop logo and city are reset before filling, so a product without a reseller
	                // does not keep the previous product's values.
	                ShopLogoImageView.Source = null;
	                ShopLogoImageView.LoadingPlaceholder = ImageSource.FromResource("FenreTia.Resources.loading_tu.gif", (Assembly)null);
	                ShopCityLabel.Text = "";
	                if (Product.Reseller != null)
	                {
	                    if (Product.Reseller.LogoUrl != null)
	                    {
	                        ShopLogoImageView.Source = (Product.Reseller).LogoUrl;
	                    }
	                    // City text is the locality, followed by the province in parentheses when
	                    // one exists; for example "Roma" and "RM" give "Roma (RM)". With no
	                    // locality the text stays empty even if a province is set.
	                    ShopCityLabel.Text = string.IsNullOrEmpty(Product.Reseller.AddressLocality) ? "" : Product.Reseller.AddressLocality + (string.IsNullOrEmpty(Product.Reseller.Province) ? "" : " ("+Product.Reseller.Province+")");
	                }
	                
	                // Line breaks are normalised: CRLF and LF become <br/>, the text is split on
	                // <br/>, and the parts are joined with Environment.NewLine, so "a\r\nb<br/>c"
	                // shows as three lines. When the reseller sets DisableDescriptions the
	                // description stays empty; a missing reseller counts as not disabled.
	                var descArray = new String[0];
	                if (Product.Description != null)
	                {
                        if (!(Product.Reseller?.DisableDescriptions ?? false))
                            descArray = Product.Description.Replace("\r\n", "<br/>").Replace("\n","<br/>").Split(new String[] { "<br/>" }, StringSplitOptions.None);
	                }
	                string description = string.Join(Environment.NewLine, descArray);
	                DescriptionLabel.Text = description;
	                // A SalePrice of zero hides both the price and the seller caption; any other
	                // value is shown with a euro sign after it.
	                SalePriceLabel.Text = Product.SalePrice == 0? "" : Product.SalePrice.ToString() + " €";
	                SelledByLabel.Text = Product.SalePrice == 0 ? "" : "Venduto da:";
	                
					SelledByLabel.VerticalTextAlignment = TextAlignment.Center;
					SelledByLabel.HorizontalTextAlignment = TextAlignment.Center;
					// The new badge shows only while the product's id is still in ProductsIds. The
					// tap handlers below remove the id and hide the badge.
					BadgeNew.IsVisible = dataservice.ProductsIds != null && dataservice.ProductsIds.Contains(Product.Id);
	                // The preferred-contact icon appears only when the reseller has an active
	                // preferred method and the current time passes the IsInWorkingDateTime check.
	                // The tap handler on the icon checks the same condition again when it is
	                // tapped.
	                if (Product.Reseller != null && Product.Reseller.PreferredContactMethodIsActive && DateTime.Now.IsInWorkingDateTime())
	                {
	                    ContactMethodWrapper.IsVisible = true;
	                    // Each method picks its own icon, tint and padding. The WhatsApp icon is
	                    // left untinted and has no padding, and NONE clears the image source.
	                    switch (Product.Reseller.PreferredContactMethod)
	                    {
	                        case Reseller.ContactMethod.PHONE:
	                            ContactMethodImage.Source = "call_big";
	                            ContactMethodImage.TintColor = Product.Reseller.PreferredContactMethodIsActive ? TUColor.Primary : Color.DarkGray;
	                            ContactMethodWrapper.Padding = new Thickness(0, TUConstants.Padding / 2);
	                            break;
	                        case Reseller.ContactMethod.MESSENGER:
	                            ContactMethodImage.Source = "messenger_big";
	                            ContactMethodImage.TintColor = Product.Reseller.PreferredContactMethodIsActive?TUColor.Primary:Color.DarkGray;
	                            ContactMethodWrapper.Padding = new Thickness(0, TUConstants.Padding / 2);
	                            break;
	                        case Reseller.ContactMethod.WHATSAPP:
	                            ContactMethodImage.Source = "whatsapp_std";
	                            ContactMethodImage.TintColor = Color.Transparent;
	                            ContactMethodWrapper.Padding = 0;
	                            break;
							case Reseller.ContactMethod.NONE:
								ContactMethodImage.Source = "";
								ContactMethodImage.TintColor = Color.Transparent;
								break;
						}
					}
					else
					{
						ContactMethodWrapper.IsVisible = false;
					}


					// Each action button is enabled only when the reseller has the data it needs.
					// A null Reseller makes every ?. check below return null or empty, so every
					// button is disabled.
					if (String.IsNullOrEmpty(Product.Reseller?.WhatsappNumber ?? "")) {
						DisableButton (WhatsappButton);
					} else {
						EnableButton (WhatsappButton);
					}
	                // The map needs a full address plus a latitude and a longitude that are
	                // neither empty nor the string "0".
	                if (string.IsNullOrEmpty(Product.Reseller?.AddressFull) || string.IsNullOrEmpty(Product.Reseller?.Latitude) || Product.Reseller?.Latitude == "0" || string.IsNullOrEmpty(Product.Reseller?.Longitude) || Product.Reseller?.Longitude == "0") {
						DisableButton (MapButton);
					} else {
						EnableButton (MapButton);
					}
					// Phone and email must form valid tel: and mailto: URIs through
					// TUUtils.IsValidUri. If the value is empty, the || stops the check before the
					// URI test reads Reseller.
					if (string.IsNullOrEmpty(Product.Reseller?.Phone)  || !TUUtils.IsValidUri("tel:"+Product.Reseller.Phone)) {
						DisableButton (CallButton);
					} else {
						EnableButton (CallButton);
					}
					if (string.IsNullOrEmpty( Product.Reseller?.Email)  || !TUUtils.IsValidUri("mailto:"+Product.Reseller.Email)) {
						DisableButton (MailButton);
					} else {
						EnableButton (MailButton);
					}
					// The messenger link is checked as a URI exactly as stored, with no scheme
					// added.
					if (string.IsNullOrEmpty( Product.Reseller?.MessengerLink) || !TUUtils.IsValidUri(Product.Reseller.MessengerLink)) {
						DisableButton (MessengerButton);
					} else {
						EnableButton (MessengerButton);
					}
					// Sets the open or closed state of the newly bound product without animation,
					// so a recycled cell that was open does not stay open for a different product.
					updateSwipedStatus(false);
				}
				// Recorded even when nothing was refilled, so the next comparison is always
				// against the latest bound product.
				lastProduct = Product;
            }
        }



        /// <summary>
        /// SwipedProduct changes when this cell or another cell publishes its open product; the
        /// cell then animates to the matching state.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == "SwipedProduct")
            {
                updateSwipedStatus();
            }
        }

        /// <summary>
        /// Opens when the shared SwipedProduct is this cell's Product, and closes otherwise,
        /// including when it is null. Open and Close run silent here, so they do not write the
        /// property again and cause a loop.
        /// </summary>
        void updateSwipedStatus(bool animated = true)
        {
            if ((Product)GetValue(SwipedProductProperty) == Product)
            {
                Open(animated);
            }
            else
            {
                Close(animated);
            }
        }

        /// <summary>
        /// Builds the cell layout. The outer grid has a name-and-price row and a data grid below
        /// it. The data grid puts the product image on the left across three rows, with the seller
        /// caption, shop logo and city on the right. A bottom row spans both columns and holds the
        /// description, contact icon and arrow.
        /// </summary>
        void SetupCellUI()
        {
            ExtendedNameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = Device.RuntimePlatform == Device.iOS ? TUFonts.IOSSemiBold : TUFonts.AndroidSemiBold,
                FontSize = TUFonts.BigFontSize,
                TextColor = TUColor.Primary,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            SalePriceLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                FontFamily = Device.RuntimePlatform == Device.iOS ? TUFonts.IOSSemiBold : TUFonts.AndroidSemiBold,
                FontSize = TUFonts.BigFontSize,
                TextColor = TUColor.TextColor
            };
            // The product image area and the image itself are both 150 units square.
            var productSize = 150;
            var imageSize = 150;
            RelativeLayout logoRelativeLayout = new RelativeLayout()
            {
                WidthRequest = productSize,
                HeightRequest = productSize,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            ImageView = new CachedImage
            {
                HeightRequest = imageSize,
                Aspect = Aspect.AspectFit,
                CacheDuration = TimeSpan.FromMinutes(5),
                DownsampleToViewSize = true,
                ErrorPlaceholder = NoImagePlaceholder
            };

            // The image is fixed at 150 by 150 at the layout's own origin, whatever the parent's
            // size.
            logoRelativeLayout.Children.Add(ImageView,
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.X;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Y;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return imageSize;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return imageSize;
                }));

            BadgeCuImageView = new Image
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Aspect = Aspect.AspectFit,
            };

            // The badge image is stretched over the whole image area, so it overlays the product
            // image.
            logoRelativeLayout.Children.Add(BadgeCuImageView,
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.X;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Y;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height;
                }));

            // The shop logo is 80 units high; both cached images keep downloads for five minutes
            // and show NoImagePlaceholder if loading fails.
            ShopLogoImageView = new CachedImage
            {
                HeightRequest = 80,
                Aspect = Aspect.AspectFit,
                CacheDuration = TimeSpan.FromMinutes(5),
                DownsampleToViewSize = true,
                ErrorPlaceholder = NoImagePlaceholder
            };

            StackLayout shopStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = TUConstants.Padding
            };

            shopStackLayout.Children.Add(ShopLogoImageView);

            ShopCityLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = Device.RuntimePlatform == Device.iOS ? TUFonts.IOSLight : TUFonts.AndroidLight,
                FontSize = TUFonts.MediumFontSize,
                TextColor = TUColor.TextColor
            };
            DescriptionLabel = new ExtendedLabel()
            {
                Style = TUConstants.DescriptionTextStyle,
                MaxLines = 4
            };
            // On iOS the four-line description ends with an ellipsis when it is cut short.
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                DescriptionLabel.LineBreakMode = LineBreakMode.TailTruncation;
            }

            // The new badge goes into MainLayout, outside the sliding box, so it does not move
            // when the cell opens. The proportional position (1, 0.5) puts it at the right edge,
            // halfway down, sized from its own size requests.
            BadgeNew = new Image() { Source = "badge_new", Margin = new Thickness(0, 0, TUConstants.Padding, 0), IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(BadgeNew, new Rectangle(1, 0.5, BadgeNew.WidthRequest, BadgeNew.HeightRequest));
            AbsoluteLayout.SetLayoutFlags(BadgeNew, AbsoluteLayoutFlags.PositionProportional);
            MainLayout.Children.Add(BadgeNew);
                                 
            // Shows the reseller's preferred contact method. OnBindingContextChanged sets its
            // source and tint.
            ContactMethodImage = new CrossPlatformTintedImage.TintedImage()
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            
            ContactMethodWrapper = new ExtendedContentView()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Padding =  new Thickness(0, TUConstants.Padding / 2),
                    Content = ContactMethodImage

                };

            // The arrow starts at 180 degrees to match the closed state that Close restores.
            SlideCellImage = new CrossPlatformTintedImage.TintedImage
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Rotation = 180,
                Source = "back_circle",
                TintColor = TUColor.Primary
            };
            // A tap on the arrow hides the badge, removes the product id from the data service,
            // and passes the cell itself to CellSwipedCommand. Nothing happens if that command is
            // missing or cannot run.
            var tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.Tapped += (sender, e) =>
            {
                if (CellSwipedCommand != null && CellSwipedCommand.CanExecute(this))
                {
                    BadgeNew.IsVisible = false;
                    RemoveProductIdsFormDataService(Product.Id);
                    CellSwipedCommand.Execute(this);
                }
            };

            ExtendedContentView slideCellImageWrapper = new ExtendedContentView()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0, TUConstants.Padding / 2),
                Margin = 0,
                Content = SlideCellImage
            };
            slideCellImageWrapper.GestureRecognizers.Add(tapRecognizer);

            // Description, contact icon and arrow share the bottom row in a 5:2:1 width ratio.
            Grid slideCellColumn = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = 0
            };
            slideCellColumn.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)

            });
            slideCellColumn.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(5, GridUnitType.Star)
            });
            slideCellColumn.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(2, GridUnitType.Star)
            });
            slideCellColumn.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            slideCellColumn.Children.Add(DescriptionLabel, 0, 0);
            slideCellColumn.Children.Add(ContactMethodWrapper, 1, 0);
            slideCellColumn.Children.Add(slideCellImageWrapper, 2, 0);

            // Name and price share a 5:1 ratio; the data grid has two equal columns and four
            // auto-height rows.
            Grid productNameAndDescriptionLayout = new Grid();
            Grid dataLayout = new Grid();

            productNameAndDescriptionLayout.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });
            productNameAndDescriptionLayout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(5, GridUnitType.Star)
            });
            productNameAndDescriptionLayout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            dataLayout.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });
            dataLayout.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });
            dataLayout.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });
            dataLayout.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });
            dataLayout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(5, GridUnitType.Star)
            });
            dataLayout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(5, GridUnitType.Star)
            });

            productNameAndDescriptionLayout.Children.Add(ExtendedNameLabel, 0, 0);
            productNameAndDescriptionLayout.Children.Add(SalePriceLabel, 1, 0);
            dataLayout.Children.Add(logoRelativeLayout, 0, 0);
            // Built in a local with the same name as the property and then stored in the property,
            // so OnBindingContextChanged can later set its text.
            Label SelledByLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = Device.RuntimePlatform == Device.iOS ? TUFonts.IOSLight : TUFonts.AndroidLight,
                FontSize = TUFonts.MediumFontSize,
                TextColor = TUColor.LightTextColor
            };
            this.SelledByLabel = SelledByLabel;

            dataLayout.Children.Add(SelledByLabel, 1, 0);
            dataLayout.Children.Add(shopStackLayout, 1, 1);
            dataLayout.Children.Add(ShopCityLabel, 1, 2);

            dataLayout.Children.Add(slideCellColumn, 0, 3);

            // The image spans the first three rows beside the seller column, and the description
            // row spans both columns.
            Grid.SetRowSpan(logoRelativeLayout, 3);
            Grid.SetColumnSpan(slideCellColumn, 2);
            // The outer grid is padded by twice the standard padding, with standard spacing
            // between its two rows.
            BoxGridLayout = new Grid { ColumnSpacing = TUConstants.Padding, RowSpacing = TUConstants.Padding, Padding = new Thickness(TUConstants.Padding * 2) };
            BoxGridLayout.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });
            BoxGridLayout.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });
            BoxGridLayout.Children.Add(productNameAndDescriptionLayout, 0, 0);
            BoxGridLayout.Children.Add(dataLayout, 0, 1);

            BoxContentView.Content = BoxGridLayout;



            // Tapping the box behaves like tapping the arrow when the product has no ClickTarget.
            // Otherwise it runs DetailsTapCommand with the product. Both paths hide the badge and
            // drop the id before running the command.
            var boxTapGesture = new TapGestureRecognizer();
            boxTapGesture.Tapped += (sender, e) =>
            {
                if (String.IsNullOrEmpty(Product.ClickTarget))
                {

                    if (CellSwipedCommand != null && CellSwipedCommand.CanExecute(this))
                    {
                        BadgeNew.IsVisible = false;
                        RemoveProductIdsFormDataService(Product.Id);
                        CellSwipedCommand.Execute(this);

                    }
                }
                else
                {
                    if (DetailsTapCommand != null && DetailsTapCommand.CanExecute(Product))
                    {
                        BadgeNew.IsVisible = false;
                        RemoveProductIdsFormDataService(Product.Id);
                        DetailsTapCommand.Execute(Product);
                    }
                }
            };
            BoxAbsoluteLayout.GestureRecognizers.Add(boxTapGesture);

            // The icon's tap handler checks the active, working-time condition again, because time
            // may have passed since the cell was bound. The true in each argument list is the same
            // flag the separate buttons compute by comparing with the preferred method. NONE and
            // other values do nothing.
            var contactMethodWrapperTapGesture = new TapGestureRecognizer();
            contactMethodWrapperTapGesture.Tapped += (sender, args) =>
            {
                if (Product.Reseller != null && Product.Reseller.PreferredContactMethodIsActive && DateTime.Now.IsInWorkingDateTime())
                {
                    switch (Product.Reseller.PreferredContactMethod)
                    {
                        case Reseller.ContactMethod.PHONE:
	                        if (CallTapCommand != null && CallTapCommand.CanExecute(new List<object> {Product, true}))
	                        {
		                        CallTapCommand.Execute(new List<object> {Product, true});
	                        }
	                        break;
                        case Reseller.ContactMethod.MESSENGER:
	                        if (MessengerTapCommand != null && MessengerTapCommand.CanExecute(new List<object> {Product, true}))
	                       {
		                        MessengerTapCommand.Execute(new List<object> {Product, true});
	                       }
	                        break;
                        case Reseller.ContactMethod.WHATSAPP:
		                    if (WhatsappTapCommand != null && WhatsappTapCommand.CanExecute(new List<object>{Product, true}))
		                    {
			                    WhatsappTapCommand.Execute(new List<object>{Product, true});
		                    }
		                    break;
	                }
                }
            };

            // Clearing first leaves exactly one recognizer on the wrapper.
            ContactMethodWrapper.GestureRecognizers.Clear();
            ContactMethodWrapper.GestureRecognizers.Add(contactMethodWrapperTapGesture);


            // WhatsApp, call and messenger commands receive a two-item list: the product, and
            // whether that channel is the reseller's preferred contact method.
            var whatsAppButtonTapGesture = new TapGestureRecognizer();
            whatsAppButtonTapGesture.Tapped += (sender, e) =>
            {
                if (WhatsappTapCommand != null &&
                    WhatsappTapCommand.CanExecute(new List<object>
                    {
                        Product,
                        Product.Reseller.PreferredContactMethod.Equals(Reseller.ContactMethod.WHATSAPP)
                    }))
                {
                    WhatsappTapCommand.Execute(new List<object>
                    {
                        Product,
                        Product.Reseller.PreferredContactMethod.Equals(Reseller.ContactMethod.WHATSAPP)
                    });
                }
            };
            WhatsappButton.GestureRecognizers.Add(whatsAppButtonTapGesture);

            // The map tap goes through ExecuteMapCommand, which passes the product only.
            var MapsButtonTapGesture = new TapGestureRecognizer();
            MapsButtonTapGesture.Tapped += (sender, e) =>
            {

                ExecuteMapCommand();
            };
            MapButton.GestureRecognizers.Add(MapsButtonTapGesture);

            var CallButtonTapGesture = new TapGestureRecognizer();
            CallButtonTapGesture.Tapped += (sender, e) =>
            {
                if (CallTapCommand != null && CallTapCommand.CanExecute(new List<object> {Product,Product.Reseller.PreferredContactMethod.Equals(Reseller.ContactMethod.PHONE) }))
                {
                    CallTapCommand.Execute(new List<object> {Product, Product.Reseller.PreferredContactMethod.Equals(Reseller.ContactMethod.PHONE) });
                }
            };
            CallButton.GestureRecognizers.Add(CallButtonTapGesture);

            // Mail and share commands receive just the product, with no preferred-method flag.
            var MailButtonTapGesture = new TapGestureRecognizer();
            MailButtonTapGesture.Tapped += (sender, e) =>
            {
                if (MailTapCommand != null && MailTapCommand.CanExecute(Product))
                {
                    MailTapCommand.Execute(Product);
                }
            };
            MailButton.GestureRecognizers.Add(MailButtonTapGesture);



            var MessengerButtonTapGesture = new TapGestureRecognizer();
            MessengerButtonTapGesture.Tapped += (sender, e) =>
            {
                if (MessengerTapCommand != null && MessengerTapCommand.CanExecute(new List<object> {Product, Product.Reseller.PreferredContactMethod.Equals(Reseller.ContactMethod.MESSENGER) }))
                {
                    MessengerTapCommand.Execute(new List<object> {Product, Product.Reseller.PreferredContactMethod.Equals(Reseller.ContactMethod.MESSENGER) });
                }
            };
            MessengerButton.GestureRecognizers.Add(MessengerButtonTapGesture);

            var shareButtonTapGesture = new TapGestureRecognizer();
            shareButtonTapGesture.Tapped += (sender, e) =>
            {
                if (ShareTapCommand != null && ShareTapCommand.CanExecute(Product))
                {
                    ShareTapCommand.Execute(Product);
                }
            };
            ShareButton.GestureRecognizers.Add(shareButtonTapGesture);
        }

        /// <summary>
        /// Runs MapTapCommand with the current product only when the command exists and accepts it.
        /// </summary>
        void ExecuteMapCommand()
        {
            if (MapTapCommand != null && MapTapCommand.CanExecute(Product))
            {
                MapTapCommand.Execute(Product);
            }
        }

        /// <summary>
        /// Drops a product id from the shared ProductsIds list in the data service, so the badge
        /// stays hidden for that product on later bindings. It does nothing when the list is null.
        /// </summary>
        void RemoveProductIdsFormDataService(string productId)
        {
            var dataservice = FreshMvvm.FreshIOC.Container.Resolve<IDataServices>();
            if (dataservice.ProductsIds != null)
            {
                dataservice.ProductsIds.Remove(productId);
            }
        }




    }
}
