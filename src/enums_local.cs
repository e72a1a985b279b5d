/// <summary>
/// Declares shared enums for steps, text kinds, factor kinds, fade direction and status, and
/// alignment; each starts at 0.
/// </summary>
public enum STEP {NONE, OPTIONS, NEWPLAYER, QUIT, RACE, RACE_COURSE, RACE_TRACK, HOME, SHARE, WEBSITE, AD1, PAID, LICENSING, END};
public enum TXT_TYPE{NONE, LABEL, HELP, INFO}
public enum FACTOR_TYPE{NONE, STRAIT, CURVE};
public enum FADE {IN, OUT}
public enum FADE_STATUS {WAITING,FADING,ENDING,STOPPED}

public enum ALIGN{NONE, LEFT, RIGHT,CENTER}
