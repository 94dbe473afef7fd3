/*
 * Helpers that plug-ins and the data model reach through MineTro.Extensibility.
 */
using System;
using MineTro.Extensibility.ObjectModel;

namespace MineTro.Extensibility
{
    public static class ExtensionMethods
    {
        public static void Select(this ISelectionService selection, ITopicNode node)
        {
            selection.Select(new[] { node });
        }

        public static double Clamp(double value, double min, double max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        public static object GetDefaultValue(this Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }
}
