using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MineTro.Extensibility
{
    /// <summary>
    /// Attaches an <see cref="INMCommand"/> and its parameter to an element. A click on the
    /// element then runs the command through <see cref="CommandManager.Execute"/>, unless a
    /// <see cref="CustomExecutionStrategy"/> for that kind of element connects it another way.
    /// </summary>
    public static class NMCommandHelper
    {
        /// <summary>
        /// For the elements <see cref="AppliesTo"/> accepts, <see cref="CommandChanged"/> is called
        /// instead of the default click handling whenever their command changes.
        /// </summary>
        public class CustomExecutionStrategy
        {
            public CustomExecutionStrategy(Func<UIElement, bool> appliesTo, Action<UIElement, DependencyPropertyChangedEventArgs> commandChanged)
            {
                AppliesTo = appliesTo;
                CommandChanged = commandChanged;
            }

            public Func<UIElement, bool> AppliesTo { get; private set; }

            public Action<UIElement, DependencyPropertyChangedEventArgs> CommandChanged { get; private set; }
        }

        private static readonly List<CustomExecutionStrategy> strategies = new List<CustomExecutionStrategy>();

        public static readonly DependencyProperty NMCommandProperty =
            DependencyProperty.RegisterAttached("NMCommand", typeof(INMCommand), typeof(NMCommandHelper), new PropertyMetadata(null, OnNMCommandChanged));

        public static readonly DependencyProperty NMCommandParameterProperty =
            DependencyProperty.RegisterAttached("NMCommandParameter", typeof(object), typeof(NMCommandHelper));

        public static void AddCustomExecutionStrategy(CustomExecutionStrategy strategy)
        {
            strategies.Add(strategy);
        }

        public static INMCommand GetNMCommand(DependencyObject element)
        {
            return (INMCommand)element.GetValue(NMCommandProperty);
        }

        public static void SetNMCommand(DependencyObject element, INMCommand value)
        {
            element.SetValue(NMCommandProperty, value);
        }

        public static object GetNMCommandParameter(DependencyObject element)
        {
            return element.GetValue(NMCommandParameterProperty);
        }

        public static void SetNMCommandParameter(DependencyObject element, object value)
        {
            element.SetValue(NMCommandParameterProperty, value);
        }

        private static void OnNMCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element == null)
                return;

            CustomExecutionStrategy strategy = strategies.FirstOrDefault(s => s.AppliesTo(element));
            if (strategy != null)
            {
                strategy.CommandChanged(element, e);
                return;
            }

            element.RemoveHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Element_Click));
            element.RemoveHandler(MenuItem.ClickEvent, new RoutedEventHandler(Element_Click));
            if (e.NewValue != null)
            {
                element.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Element_Click));
                element.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(Element_Click));
            }
        }

        private static void Element_Click(object sender, RoutedEventArgs e)
        {
            // Clicks on child items bubble up here too; they run their own command.
            if (e.OriginalSource != sender)
                return;

            CommandManager.Execute((DependencyObject)sender);
            e.Handled = true;
        }
    }
}
