namespace SLEETTools.Common
{
    /// <summary>
    /// The result of a SLEET tool, which is also its exit code. The two tools name success
    /// differently; both names are 0.
    /// </summary>
    public enum SLEETErrorCodes
    {
        SLEET_ERR_OK = 0,
        ErrorNone = 0,
        SLEET_ERR_OTHER = 1,
        SLEET_ERR_ARGUMENT = 2,
        SLEET_ERR_MISSING_ARG_2 = 3,
        SLEET_ERR_DSIO_TEST_MAPPING_FAIL = 4,
        SLEET_ERR_DSIO_TEST_SIO_INDEX_FAIL = 5,
        ErrorFatal = 6,
        ErrorPortConnectionFailed = 7,
        ErrorCapacitanceTestFailed = 8,
        ErrorFailedWriteCapacitanceTestResultsToFile = 9,
    }
}
