/*
 * Lists five printer version kinds, numbered zero through four in declaration order.
 */
namespace SolnoVex
{
    public enum CO_PRINTERVERSION
    {
        PV_SERIALNUMBER = 00,
        PV_FIRMWARE = 01,
        PV_BOOTKERNEL = 02,
        PV_LCA = 03,
        PV_BLLPRINT = 04,
    }
}
