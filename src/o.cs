// Stands in for the project's payload class o<T>, absent from src: the backend reads its value as Item1.
public class o<T>
{
    public T Item1 { get; }

    public o(T item1)
    {
        Item1 = item1;
    }
}
