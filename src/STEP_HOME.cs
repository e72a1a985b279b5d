/// <summary>
/// Lists eleven named states, numbered 0 to 10 by declaration order.
/// </summary>
public enum STEP_HOME{NONE, START, TOP, TRACK, COURSE, PLAYER, NEW_PLAYER, MUSIC, DIFFICULTY, FADE_OUT, END};
