/*
 * Sets a property on a target object from a value given as text, converting it by parsing
 * generated XAML. By default the target is the action's own AssociatedObject, through a one-way
 * binding set up in the constructor. Execute finds the public property named by PropertyName on
 * the target's runtime type, wraps Value in an element of that property's type, loads the markup
 * with XamlReader and assigns the resulting object.
 */
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace Gazette.Windows.Interactivity
{
    public sealed class ChangePropertyTriggerAction : InteractionTriggerAction
    {
        public static readonly DependencyProperty TargetObjectProperty =
            DependencyProperty.Register(
                "TargetObject",
                typeof(object),
                typeof(ChangePropertyTriggerAction));
        public object TargetObject
        {
            get => GetValue(TargetObjectProperty);
            set => SetValue(TargetObjectProperty, value);
        }

        public static readonly DependencyProperty PropertyNameProperty =
            DependencyProperty.Register(
                "PropertyName",
                typeof(PropertyPath),
                typeof(ChangePropertyTriggerAction));
        public PropertyPath PropertyName
        {
            get => (PropertyPath)GetValue(PropertyNameProperty);
            set => SetValue(PropertyNameProperty, value);
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                "Value",
                typeof(object),
                typeof(ChangePropertyTriggerAction));
        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public ChangePropertyTriggerAction()
        {
            // One-way binding to its own AssociatedObject; setting TargetObject directly replaces
            // it.
            Binding binding = new Binding
            {
                Source = this,
                Path = new PropertyPath("AssociatedObject"),
                Mode = BindingMode.OneWay
            };
            BindingOperations.SetBinding(this, TargetObjectProperty, binding);
        }

        protected internal override void Execute(object parameter)
        {
            if (TargetObject == null)
            {
                return;
            }
            PropertyInfo property = TargetObject.GetType().GetProperty(PropertyName.Path);
            var propertyType = property.PropertyType;
            string type = propertyType.Name;
            string xmlns = propertyType.Namespace;
            string assembly = propertyType.Assembly.GetName().Name;
            // Example: for a property of type Double in namespace System and a Value of 1.5, the
            // markup is a c:Double element whose text is 1.5, with c mapped to the CLR namespace
            // and assembly of that type. Value is formatted with the invariant culture.
            string template = string.Format(
                CultureInfo.InvariantCulture,
                "<c:{0} xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:c='clr-namespace:{1};assembly={2}'>{3}</c:{0}>",
                type,
                xmlns,
                assembly,
                Value);
            var stream = new MemoryStream();
            var sw = new StreamWriter(stream);
            sw.Write(template);
            // Flush pushes the buffered text into the stream, and rewinding lets XamlReader read
            // it from the start.
            sw.Flush();
            stream.Position = 0;
            property.SetValue(TargetObject, System.Windows.Markup.XamlReader.Load(stream));
        }
    }
}
