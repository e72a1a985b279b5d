/// <summary>
/// Six states numbered 0 to 5; internal, as it has no public modifier.
/// </summary>
enum STEP_RACE{NONE, RACE, ENDRACE, GAMEOVER, RESTART, END};
