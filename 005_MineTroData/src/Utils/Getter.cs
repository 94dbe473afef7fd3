/*
 * A parameterless delegate that returns a value of type T on each call.
 */
namespace MineTro.Data.Utils {
    public delegate T Getter<T>();
}
