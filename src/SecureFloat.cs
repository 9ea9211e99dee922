// Stands in for the project's SecureFloat, absent from src: a float kept as a value type that converts to and from float.
public struct SecureFloat
{
    private readonly float _value;

    public SecureFloat(float value)
    {
        _value = value;
    }

    public static implicit operator SecureFloat(float value) => new SecureFloat(value);
    public static implicit operator float(SecureFloat value) => value._value;

    public override string ToString() => _value.ToString();
}
