/// <summary>
/// Option sets for which axes a joystick reads and for its mode.
/// </summary>
public enum AxisOptions { Both, Horizontal, Vertical }
public enum JoystickType { Fixed, Floating, Dynamic }
