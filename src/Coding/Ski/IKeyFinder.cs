/*
 * Looks up private and public key strings by region and workstation identifiers.
 */
namespace SolnoVex.Coding.Ski
{
    public interface IKeyFinder
    {
        string GetPrivateKey(int regionId, int workstationId);
        string GetPublicKey(int regionId, int workstationId);
    }
}
