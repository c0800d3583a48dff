using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Insight.Common
{
    /// <summary>
    /// Lets the BinaryFormatter write an ObservableCollection&lt;T&gt; as the plain array of its
    /// items, and read it back into a new collection.
    /// </summary>
    public class ObservableCollectionSerializationSurrogate<T> : ISerializationSurrogate
    {
        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            info.AddValue("items", new List<T>((ObservableCollection<T>)obj).ToArray());
        }

        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            return new ObservableCollection<T>((T[])info.GetValue("items", typeof(T[])));
        }
    }
}
