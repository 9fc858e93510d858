// Stand-in for Xamarin.Forms (not served by any registry here): bindable objects, bindings, elements and styles.
// No rendering: the console phone (stubs/Phone) reads the element tree.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

	public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

	public sealed class BindableProperty
	{
		public string PropertyName { get; private set; }
		public Type ReturnType { get; private set; }
		public Type DeclaringType { get; private set; }
		public object DefaultValue { get; private set; }
		public BindingMode DefaultBindingMode { get; private set; }
		internal BindingPropertyChangedDelegate PropertyChanged;

		public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null, BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
		{
			return new BindableProperty
			{
				PropertyName = propertyName,
				ReturnType = returnType,
				DeclaringType = declaringType,
				DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null),
				DefaultBindingMode = defaultBindingMode,
				PropertyChanged = propertyChanged
			};
		}

		public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null)
		{
			return Create(propertyName, returnType, declaringType, defaultValue);
		}
	}

	public class BindableObject : INotifyPropertyChanged
	{
		readonly Dictionary<BindableProperty, object> _values = new Dictionary<BindableProperty, object>();
		readonly Dictionary<BindableProperty, BindingExpression> _bindings = new Dictionary<BindableProperty, BindingExpression>();
		object _bindingContext;
		bool _bindingContextSet;

		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler BindingContextChanged;

		public object BindingContext
		{
			get { return _bindingContext; }
			set
			{
				_bindingContextSet = true;
				ChangeBindingContext(value);
			}
		}

		internal void SetInheritedBindingContext(object value)
		{
			if (!_bindingContextSet)
			{
				ChangeBindingContext(value);
			}
		}

		void ChangeBindingContext(object value)
		{
			if (ReferenceEquals(_bindingContext, value))
			{
				return;
			}
			_bindingContext = value;
			foreach (var binding in _bindings.Values.ToList())
			{
				binding.Apply();
			}
			OnBindingContextChanged();
		}

		protected virtual void OnBindingContextChanged()
		{
			BindingContextChanged?.Invoke(this, EventArgs.Empty);
		}

		public bool IsSet(BindableProperty property)
		{
			return _values.ContainsKey(property);
		}

		public object GetValue(BindableProperty property)
		{
			return _values.TryGetValue(property, out var value) ? value : property.DefaultValue;
		}

		public void SetValue(BindableProperty property, object value)
		{
			SetValue(property, value, false);
		}

		internal void SetValue(BindableProperty property, object value, bool fromBinding)
		{
			value = ValueConverter.To(value, property.ReturnType, property.DefaultValue);
			var oldValue = GetValue(property);
			_values[property] = value;
			if (Equals(oldValue, value))
			{
				return;
			}
			OnPropertyChanged(property.PropertyName);
			property.PropertyChanged?.Invoke(this, oldValue, value);
			if (!fromBinding && _bindings.TryGetValue(property, out var binding))
			{
				binding.PushToSource(value);
			}
		}

		public void SetBinding(BindableProperty targetProperty, BindingBase binding)
		{
			RemoveBinding(targetProperty);
			var expression = new BindingExpression(this, targetProperty, (Binding)binding);
			_bindings[targetProperty] = expression;
			expression.Apply();
		}

		public void SetBinding(BindableProperty targetProperty, string path)
		{
			SetBinding(targetProperty, new Binding(path));
		}

		public void RemoveBinding(BindableProperty property)
		{
			if (_bindings.TryGetValue(property, out var old))
			{
				old.Detach();
				_bindings.Remove(property);
			}
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	public interface IValueConverter
	{
		object Convert(object value, Type targetType, object parameter, CultureInfo culture);
		object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
	}

	public abstract class BindingBase
	{
		public BindingMode Mode { get; set; }

		/// <summary>Reads this binding's path on the given source (the phone uses it for picker items).</summary>
		public abstract object Evaluate(object source);
	}

	public sealed class Binding : BindingBase
	{
		public string Path { get; set; }
		public IValueConverter Converter { get; set; }
		public object ConverterParameter { get; set; }
		public object Source { get; set; }

		public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null)
		{
			Path = path;
			Mode = mode;
			Converter = converter;
			ConverterParameter = converterParameter;
			// stringFormat is dropped and no StringFormat is kept, so bound values are never
			// formatted, unlike Forms.
			Source = source;
		}

		public override object Evaluate(object source)
		{
			foreach (var part in (Path ?? ".").Split('.'))
			{
				if (source == null || part.Length == 0)
				{
					continue;
				}
				// Only plain property names are followed: an indexer part such as Items[0] finds
				// no property and gives null, whereas Forms supports indexers in paths.
				source = source.GetType().GetProperty(part)?.GetValue(source);
			}
			return source;
		}

		internal void SetSourceValue(object source, object value)
		{
			var parts = Path.Split('.');
			for (int i = 0; i < parts.Length - 1 && source != null; i++)
			{
				source = source.GetType().GetProperty(parts[i])?.GetValue(source);
			}
			var property = source?.GetType().GetProperty(parts[parts.Length - 1]);
			if (property != null && property.CanWrite)
			{
				property.SetValue(source, ValueConverter.To(value, property.PropertyType, null));
			}
		}
	}

	/// <summary>One binding applied to one target property; source changes reach the target on the main thread.</summary>
	sealed class BindingExpression
	{
		readonly BindableObject _target;
		readonly BindableProperty _property;
		readonly Binding _binding;
		INotifyPropertyChanged _observed;
		bool _updating;

		public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
		{
			_target = target;
			_property = property;
			_binding = binding;
		}

		BindingMode Mode => _binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : _binding.Mode;

		object Source => _binding.Source ?? _target.BindingContext;

		public void Apply()
		{
			Detach();
			var source = Source;
			if (Mode == BindingMode.OneWayToSource)
			{
				PushToSource(_target.GetValue(_property));
				return;
			}
			if (Mode != BindingMode.OneTime)
			{
				_observed = source as INotifyPropertyChanged;
				if (_observed != null)
				{
					_observed.PropertyChanged += OnSourceChanged;
				}
			}
			UpdateTarget();
		}

		public void Detach()
		{
			if (_observed != null)
			{
				_observed.PropertyChanged -= OnSourceChanged;
				_observed = null;
			}
		}

		void OnSourceChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only the first part of the path is watched, on the source itself: for a path A.B, a
			// change raised by the object held in A never reaches the target, whereas Forms
			// listens along the whole path.
			var first = (_binding.Path ?? ".").Split('.')[0];
			if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == first)
			{
				UiLoop.Run(UpdateTarget);
			}
		}

		void UpdateTarget()
		{
			var source = Source;
			object value = source == null ? _property.DefaultValue : _binding.Evaluate(source);
			if (_binding.Converter != null)
			{
				value = _binding.Converter.Convert(value, _property.ReturnType, _binding.ConverterParameter, CultureInfo.CurrentCulture);
			}
			_updating = true;
			try
			{
				_target.SetValue(_property, value, true);
			}
			finally
			{
				_updating = false;
			}
		}

		public void PushToSource(object value)
		{
			var source = Source;
			if (_updating || source == null || (Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource))
			{
				return;
			}
			if (_binding.Converter != null)
			{
				// ConvertBack gets null as its target type, where Forms passes the source
				// property's type, so a converter that reads targetType must allow null here.
				value = _binding.Converter.ConvertBack(value, null, _binding.ConverterParameter, CultureInfo.CurrentCulture);
			}
			_binding.SetSourceValue(source, value);
		}
	}

	static class ValueConverter
	{
		/// <summary>Converts as Forms' type converters do: implicit operators (string to ImageSource...), numbers, nullables.</summary>
		public static object To(object value, Type type, object fallback)
		{
			if (type == null || type == typeof(object))
			{
				return value;
			}
			var underlying = Nullable.GetUnderlyingType(type) ?? type;
			if (value == null)
			{
				return type.IsValueType && underlying == type ? Activator.CreateInstance(type) : null;
			}
			if (underlying.IsInstanceOfType(value))
			{
				return value;
			}
			var implicitOperator = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
				.FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
			if (implicitOperator != null)
			{
				return implicitOperator.Invoke(null, new[] { value });
			}
			try
			{
				return underlying == typeof(string) ? value.ToString() : System.Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return fallback;
			}
		}
	}

	public class Effect
	{
	}

	public class RoutingEffect : Effect
	{
		public string ResolveId { get; }

		protected RoutingEffect(string effectId)
		{
			ResolveId = effectId;
		}
	}

	public class Setter
	{
		public BindableProperty Property { get; set; }
		public object Value { get; set; }
	}

	public class Style
	{
		public Type TargetType { get; }
		public IList<Setter> Setters { get; } = new List<Setter>();

		public Style(Type targetType)
		{
			TargetType = targetType;
		}

		internal void Apply(BindableObject target)
		{
			// Any property already set counts, even one set by an earlier style, so assigning a
			// second style leaves the first style's values in place; Forms removes the old style's
			// values when the style changes.
			foreach (var setter in Setters.Where(s => !target.IsSet(s.Property)))
			{
				target.SetValue(setter.Property, setter.Value);
			}
		}
	}

	public class Element : BindableObject
	{
		Element _parent;

		public Element Parent
		{
			get { return _parent; }
			set
			{
				_parent = value;
				if (value != null)
				{
					SetInheritedBindingContext(value.BindingContext);
				}
			}
		}

		public IList<Effect> Effects { get; } = new List<Effect>();

		/// <summary>The child elements, in the order they are laid out.</summary>
		public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

		protected override void OnBindingContextChanged()
		{
			foreach (var child in LogicalChildren.ToList())
			{
				child.SetInheritedBindingContext(BindingContext);
			}
			base.OnBindingContextChanged();
		}

		internal void Adopt(Element child)
		{
			if (child != null)
			{
				child.Parent = this;
			}
		}
	}

	public class FocusEventArgs : EventArgs
	{
		public bool IsFocused { get; }
		public VisualElement VisualElement { get; }

		public FocusEventArgs(VisualElement visualElement, bool isFocused)
		{
			VisualElement = visualElement;
			IsFocused = isFocused;
		}
	}

	public class VisualElement : Element
	{
		public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(VisualElement), true);
		public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool), typeof(VisualElement), true);
		public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create("InputTransparent", typeof(bool), typeof(VisualElement), false);
		public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create("IsFocused", typeof(bool), typeof(VisualElement), false, BindingMode.OneWayToSource);
		public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(VisualElement), Color.Default);
		public static readonly BindableProperty OpacityProperty = BindableProperty.Create("Opacity", typeof(double), typeof(VisualElement), 1d);
		public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create("HeightRequest", typeof(double), typeof(VisualElement), -1d);
		public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create("WidthRequest", typeof(double), typeof(VisualElement), -1d);
		public static readonly BindableProperty TranslationXProperty = BindableProperty.Create("TranslationX", typeof(double), typeof(VisualElement), 0d);
		public static readonly BindableProperty TranslationYProperty = BindableProperty.Create("TranslationY", typeof(double), typeof(VisualElement), 0d);
		public static readonly BindableProperty RotationProperty = BindableProperty.Create("Rotation", typeof(double), typeof(VisualElement), 0d);

		static VisualElement _focused;
		Style _style;

		public event EventHandler<FocusEventArgs> Focused;
		public event EventHandler<FocusEventArgs> Unfocused;

		public bool IsVisible { get { return (bool)GetValue(IsVisibleProperty); } set { SetValue(IsVisibleProperty, value); } }
		public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }
		public bool InputTransparent { get { return (bool)GetValue(InputTransparentProperty); } set { SetValue(InputTransparentProperty, value); } }
		public bool IsFocused => (bool)GetValue(IsFocusedProperty);
		public Color BackgroundColor { get { return (Color)GetValue(BackgroundColorProperty); } set { SetValue(BackgroundColorProperty, value); } }
		public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
		public double HeightRequest { get { return (double)GetValue(HeightRequestProperty); } set { SetValue(HeightRequestProperty, value); } }
		public double WidthRequest { get { return (double)GetValue(WidthRequestProperty); } set { SetValue(WidthRequestProperty, value); } }
		public double TranslationX { get { return (double)GetValue(TranslationXProperty); } set { SetValue(TranslationXProperty, value); } }
		public double TranslationY { get { return (double)GetValue(TranslationYProperty); } set { SetValue(TranslationYProperty, value); } }
		public double Rotation { get { return (double)GetValue(RotationProperty); } set { SetValue(RotationProperty, value); } }

		// No layout pass measures anything on the phone: an element is as high as it asks (else a nominal line),
		// and a vertical stack places its children one under the other.
		const double NominalHeight = 40;

		public double X => 0;
		public double Width => -1;
		public double Height => HeightRequest >= 0 ? HeightRequest : NominalHeight;

		public double Y
		{
			get
			{
				var stack = Parent as StackLayout;
				if (stack == null || stack.Orientation != StackOrientation.Vertical)
				{
					return 0;
				}
				return stack.Padding.Top + stack.Children.TakeWhile(c => c != this).Where(c => c.IsVisible).Sum(c => c.Height + stack.Spacing);
			}
		}

		public Style Style
		{
			get { return _style; }
			set
			{
				_style = value;
				value?.Apply(this);
			}
		}

		public INavigation Navigation => new NavigationProxy(this);

		public bool Focus()
		{
			if (_focused != null && _focused != this)
			{
				_focused.Unfocus();
			}
			_focused = this;
			if (!IsFocused)
			{
				SetValue(IsFocusedProperty, true);
				Focused?.Invoke(this, new FocusEventArgs(this, true));
			}
			// Always true here, even for a hidden or disabled element; in Forms the result tells
			// whether the platform actually gave focus.
			return true;
		}

		public void Unfocus()
		{
			if (_focused == this)
			{
				_focused = null;
			}
			if (IsFocused)
			{
				SetValue(IsFocusedProperty, false);
				Unfocused?.Invoke(this, new FocusEventArgs(this, false));
			}
		}
	}

	public class View : VisualElement
	{
		public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create("HorizontalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
		public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create("VerticalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
		public static readonly BindableProperty MarginProperty = BindableProperty.Create("Margin", typeof(Thickness), typeof(View), default(Thickness));

		public LayoutOptions HorizontalOptions { get { return (LayoutOptions)GetValue(HorizontalOptionsProperty); } set { SetValue(HorizontalOptionsProperty, value); } }
		public LayoutOptions VerticalOptions { get { return (LayoutOptions)GetValue(VerticalOptionsProperty); } set { SetValue(VerticalOptionsProperty, value); } }
		public Thickness Margin { get { return (Thickness)GetValue(MarginProperty); } set { SetValue(MarginProperty, value); } }

		public IList<IGestureRecognizer> GestureRecognizers { get; } = new List<IGestureRecognizer>();
	}

	public class Easing
	{
		public static readonly Easing CubicOut = new Easing();
		public static readonly Easing CubicInOut = new Easing();
	}

	/// <summary>Animations end at once on the phone: they just set the final value.</summary>
	public static class ViewExtensions
	{
		public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
		{
			view.TranslationX = x;
			view.TranslationY = y;
			// Gives true, which Forms' animation tasks return only when an animation was
			// cancelled; a finished animation there gives false.
			return Task.FromResult(true);
		}

		public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null)
		{
			view.Rotation = rotation;
			return Task.FromResult(true);
		}
	}
}
