/*
 * Result codes that the repository returns as ints. Numbering starts at 1.
 */
namespace Authentication.BusinessObjects.Implementation
{
    public enum ResponseMessage
    {
        RecordViewSuccess = 1,
        RecordSavedSuccess,
        InvalidLogin,
        RecordNotFound,
        RecordAlreadyExists
    }
}
