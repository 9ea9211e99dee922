// Stands in for the project's SecureInt, absent from src: an int kept as a value type that converts to and from int.
public struct SecureInt
{
    private readonly int _value;

    public SecureInt(int value)
    {
        _value = value;
    }

    public int Value => _value;

    public static implicit operator SecureInt(int value) => new SecureInt(value);
    public static implicit operator int(SecureInt value) => value._value;

    public override string ToString() => _value.ToString();
}
