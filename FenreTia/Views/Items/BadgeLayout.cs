/*
 * A small badge: a styled box with a white label stacked on top of it at the same size, showing
 * the BadgeNumber bindable property as text. The whole layout ignores touches so that it can sit
 * over another control.
 */
using System;
using Xamarin.Forms;
using Evdelia.Renderers;
using FenreTia.Renderers;
using FenreTia.Helpers;

namespace FenreTia.Views.Items
{
    public class BadgeLayout : RelativeLayout
    {
		Label BadgeLabel { get; set; }
		/// <summary>
		/// Bindable so a view model can drive it; the default is 0.
		/// </summary>
		public static readonly BindableProperty BadgeNumberProperty = BindableProperty.Create (propertyName: "BadgeNumber",
			returnType: typeof(int),
			declaringType: typeof(BadgeLayout),
			defaultValue: 0);

		public int BadgeNumber 
		{ 
			get { return (int)GetValue (BadgeLayout.BadgeNumberProperty); }
			set { SetValue (BadgeLayout.BadgeNumberProperty, value); }
		}

        public BadgeLayout()
        {
			// BadgeLabel box
			{
				var badgeBox = new Evdelia.Renderers.ExtendedBoxView{
					Style = TUConstants.BadgeBoxViewStyle
				};

				BadgeLabel = new Label
				{
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					TextColor = Color.White,
					FontSize = Device.RuntimePlatform == Device.iOS ? TUFonts.SmallFontSize : TUFonts.SmallFontSize - 2,
				};

				// Box and label both sit at the origin and take the box's WidthRequest and
				// HeightRequest rather than the parent's size, so the style decides the badge size
				// and the text stays centered over the box.
				this.Children.Add (badgeBox, Constraint.RelativeToParent (parent => 0),
			                                Constraint.RelativeToParent (parent => 0),
			                                Constraint.RelativeToParent (parent => badgeBox.WidthRequest),
			                                Constraint.RelativeToParent (parent => badgeBox.HeightRequest)
				);
				this.Children.Add (BadgeLabel, Constraint.RelativeToParent (parent => 0),
			                                   Constraint.RelativeToParent (parent => 0),
			                                   Constraint.RelativeToParent (parent => badgeBox.WidthRequest),
			                                   Constraint.RelativeToParent (parent => badgeBox.HeightRequest)
				);
			}
			// Taps fall through the badge to whatever control lies beneath it.
			this.InputTransparent = true;
        }

		/// <summary>
		/// The label is only filled in here, so it stays empty until BadgeNumber first changes
		/// value; setting it to 3, for example, shows "3".
		/// </summary>
		protected override void OnPropertyChanged (string propertyName = null)
		{
			base.OnPropertyChanged (propertyName);

			if (propertyName.Equals ("BadgeNumber")) {
				BadgeLabel.Text = BadgeNumber.ToString ();
			}
		}
    }
}
