/// <summary>
/// Lists named timer operations as consecutive integers, Reset 0 through GetElapsedTime 6.
/// </summary>
public enum DirectXTimer : int {
    Reset = 0,
    Start,

    Stop,
    Advance,
    GetAbsoluteTime,
    GetApplicationTime,

    GetElapsedTime
}
