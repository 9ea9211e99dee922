// Stands in for the project's payload class aa<T>, absent from src: the backend reads its value as Item1.
public class aa<T>
{
    public T Item1 { get; }

    public aa(T item1)
    {
        Item1 = item1;
    }
}
