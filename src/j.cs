// Stands in for the project's payload class j<T1, T2>, absent from src: the backend reads its values as Item1 and Item2.
public class j<T1, T2>
{
    public T1 Item1 { get; }
    public T2 Item2 { get; }

    public j(T1 item1, T2 item2)
    {
        Item1 = item1;
        Item2 = item2;
    }
}
