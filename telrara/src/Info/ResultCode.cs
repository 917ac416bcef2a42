namespace telrara.Info
{
    /// <summary> How a query ended. The success and error codes are each known under several names. </summary>
    public enum ResultCode
    {
        NOT_EXECUTED = 0,
        SUCCESS = 1,
        Okay = SUCCESS,
        EXECUTE = SUCCESS,
        QUERY_RESULT = SUCCESS,
        OPERATION_ERROR = 2,
        Error = OPERATION_ERROR,
    }
}
