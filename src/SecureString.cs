// Stands in for the project's SecureString, absent from src: a string kept as a value type that converts to and from string.
public struct SecureString
{
    private readonly string _value;

    public SecureString(string value)
    {
        _value = value;
    }

    public string Value => _value;

    public static implicit operator SecureString(string value) => new SecureString(value);
    public static implicit operator string(SecureString value) => value._value;

    public override string ToString() => _value;
}
