// Stands in for the project's SecureLong, absent from src: a long kept as a value type that converts to and from long.
public struct SecureLong
{
    private readonly long _value;

    public SecureLong(long value)
    {
        _value = value;
    }

    public long Value => _value;

    public static implicit operator SecureLong(long value) => new SecureLong(value);
    public static implicit operator long(SecureLong value) => value._value;

    public override string ToString() => _value.ToString();
    public string ToString(string format) => _value.ToString(format);
}
