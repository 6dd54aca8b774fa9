namespace GolfMini
{
    /// <summary>
    /// Wraps a single value as a JSON request body: {"v": value}.
    /// </summary>
    public class mx<T>
    {
        public T v;

        public mx(T value)
        {
            v = value;
        }
    }
}
