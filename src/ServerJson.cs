// Stands in for the project's payload classes ServerJson<T1, T2> and ServerJson<T1, T2, T3>, absent from src: the backend reads their values as Item1, Item2, Item3.
public class ServerJson<T1, T2>
{
    public T1 Item1 { get; }
    public T2 Item2 { get; }

    public ServerJson(T1 item1, T2 item2)
    {
        Item1 = item1;
        Item2 = item2;
    }
}

public class ServerJson<T1, T2, T3>
{
    public T1 Item1 { get; }
    public T2 Item2 { get; }
    public T3 Item3 { get; }

    public ServerJson(T1 item1, T2 item2, T3 item3)
    {
        Item1 = item1;
        Item2 = item2;
        Item3 = item3;
    }
}
