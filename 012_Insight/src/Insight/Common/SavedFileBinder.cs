using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Insight.Common
{
    /// <summary>
    /// Binds the types named in a file read with the BinaryFormatter (a project, its data, a camera) and
    /// refuses, with a SerializationException, every type such files do not hold, so that a file from
    /// elsewhere cannot make the reader build any other object. Allowed are the program's and Eyeshot's
    /// types, and the framework types they keep: primitives, enums, strings, the collections, colours,
    /// fonts, images and exceptions; arrays and generic types only of allowed types.
    /// </summary>
    internal class SavedFileBinder : SerializationBinder
    {
        static readonly Assembly[] programAssemblies = { typeof(SavedFileBinder).Assembly, typeof(devDept.Geometry.Point3D).Assembly, typeof(devDept.Eyeshot.Entities.Entity).Assembly };

        static readonly Assembly[] exceptionAssemblies = { typeof(object).Assembly, typeof(Uri).Assembly, typeof(Enumerable).Assembly };

        static readonly HashSet<Type> frameworkTypes = new HashSet<Type>
        {
            typeof(object), typeof(string), typeof(DateTime), typeof(TimeSpan), typeof(Guid), typeof(Nullable<>),
            typeof(List<>), typeof(Dictionary<,>), typeof(KeyValuePair<,>), typeof(ObservableCollection<>), typeof(BitArray),
            typeof(Color), typeof(Point), typeof(Size), typeof(Font), typeof(Bitmap), new Exception().Data.GetType(),
        };

        /// <summary>Maps the names of an older file to today's types before the check, if set.</summary>
        readonly SerializationBinder typeNames;

        internal SavedFileBinder(SerializationBinder typeNames = null)
        {
            this.typeNames = typeNames;
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = typeNames != null ? typeNames.BindToType(assemblyName, typeName) : Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsAllowed(type))
                throw new SerializationException("The file holds a type it may not hold: " + typeName + ", " + assemblyName);
            return type;
        }

        static bool IsAllowed(Type type)
        {
            if (type.HasElementType)
                return IsAllowed(type.GetElementType());
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                return IsAllowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsAllowed);
            return type.IsPrimitive || type.IsEnum || programAssemblies.Contains(type.Assembly) || frameworkTypes.Contains(type)
                // The types these keep inside: an ObservableCollection's monitor, a dictionary's key comparer.
                || (type.IsNested && frameworkTypes.Contains(type.DeclaringType))
                || (type.Assembly == typeof(object).Assembly && type.BaseType != null && type.BaseType.IsGenericType && type.BaseType.GetGenericTypeDefinition() == typeof(EqualityComparer<>))
                || (typeof(Exception).IsAssignableFrom(type) && exceptionAssemblies.Contains(type.Assembly));
        }
    }
}
