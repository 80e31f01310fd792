[System.Flags]
public enum OperationCode
{
    EndGame = 1,
    GetGameInfo = 2
}

public enum ReturnCode
{
    Ok,
    Error
}
