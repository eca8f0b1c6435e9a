/*
 * Public enum of five service kinds, numbered 0 to 4; Custom is 0, the default.
 */
namespace Tools.APIClient.Models;

public enum ServiceType {
    Custom,
    RDP,
    HTTP,
    HTTPS,
    VNC
}
