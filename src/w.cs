// Stands in for the project's payload class w<T>, absent from src: the backend reads its value as Item1.
public class w<T>
{
    public T Item1 { get; }

    public w(T item1)
    {
        Item1 = item1;
    }
}
