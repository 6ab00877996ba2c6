/*
 * Outcome codes that IBTLEDevice.connect returns for a Bluetooth LE connection attempt.
 */
namespace DeviceManager.communication.btle {
    public enum BTLEResult {
        SUCCESS,
        NOT_AVAILABLE,
        PAIRING_FAILED,
        NOT_SUPPORTED,
        ERROR
    }
}
