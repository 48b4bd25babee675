/*
 * Lists the status codes returned by every native SPI call. Ok is zero and the rest count up from
 * 1 in declaration order, so for example DeviceNotFound is 2.
 */
namespace LibMpsseWrapper.Types;

public enum FtResult : int
{
    Ok = 0,
    InvalidHandle,
    DeviceNotFound,
    DeviceNotOpened,
    IoError,
    InsufficientResources,
    InvalidParameter,
    InvalidBaudRate,
    DeviceNotOpenedForErase,
    DeviceNotOpenedForWrite,
    FailedToWriteDevice,
    EepromReadFailed,
    EepromWriteFailed,
    EepromEraseFailed,
    EepromNotPresent,
    EepromNotProgrammed,
    InvalidArgs,
    NotSupported,
    OtherError,
    DeviceListNotReady
}
