/*
 * Outcome of an activation: success, connection failure, rejected postal code or another failure.
 */
namespace LanvaVex
{
    public enum ActivationErrors
    {
        OK,
        CONNECTION,
        WRONGPOSTALCODE,
        GENERIC
    }
}
