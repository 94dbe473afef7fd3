/*
 * Creates the objects of the host program for plug-ins. The classes live in parts above this one,
 * so each registers its construction here: the data model its maps and undo-aware lists, the GUI
 * its commands.
 */
using System;
using System.Collections.Generic;
using MineTro.Extensibility.ObjectModel;

namespace MineTro.Extensibility
{
    public static class ObjectFactory
    {
        public static Func<IMap> CreateMapFunction { get; set; }

        public static Func<AttachedPropertyHost, Type, IEnumerable<object>, object> CreateUndoawareListFunctionFromAttachedPropertyHost { get; set; }

        public static Func<AttachedObject, Type, IEnumerable<object>, object> CreateUndoAwareListFunctionFromAttachedObject { get; set; }

        public static Func<Func<object>, Func<object>, INMCommand, IGuiCommand> CreateGuiCommandFunction { get; set; }

        public static IGuiCommand CreateGuiCommand(Func<object> createHeader, Func<object> createImage, INMCommand command)
        {
            return CreateGuiCommandFunction(createHeader, createImage, command);
        }
    }
}
