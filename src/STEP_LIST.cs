/// <summary>
/// Lists seven named states, numbered 0 to 6 by declaration order.
/// </summary>
public enum STEP_LIST{NONE, IN, IN_INV, ON, OUT, OUT_INV, OFF};
