// Stand-in for the Control iD iDBio SDK's RetCode: success 0, warnings positive, errors negative.
namespace ControliD
{
    public enum RetCode
    {
        RetCodeNoFingerDetected = -21,
        RetCodeCanceled = -20,
        RetCodeBusy = -19,
        RetCodeIdNotIdentified = -18,
        RetCodeNotAllowed = -17,
        RetCodeNotAvailable = -16,
        RetCodeInvalidErrorCode = -15,
        RetCodeNotFound = -14,
        RetCodeNoSpace = -13,
        RetCodeFlashInvalidFirmware = -12,
        RetCodeMatchingError = -11,
        RetCodeMergeError = -10,
        RetCodeAlreadyExists = -9,
        RetCodeHostCommunicationError = -8,
        RetCodeUSBCommunicationError = -7,
        RetCodeTimeout = -6,
        RetCodeDeviceError = -5,
        RetCodeInvalidParameters = -4,
        RetCodeNullPointerArgument = -3,
        RetCodeDeviceNotFound = -2,
        RetCodeUnknownError = -1,
        RetCodeSuccess = 0,
        RetCodeLibAlreadyInitialized = 1,
        RetCodeTemplateListEmpty = 2,
        RetCodeTemplateOverwritten = 3
    }
}
