// Stands in for the project's SecureBool, absent from src: a bool kept as a value type that converts to and from bool.
public struct SecureBool
{
    private readonly bool _value;

    public SecureBool(bool value)
    {
        _value = value;
    }

    public static implicit operator SecureBool(bool value) => new SecureBool(value);
    public static implicit operator bool(SecureBool value) => value._value;

    public override string ToString() => _value.ToString();
}
