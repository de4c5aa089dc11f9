/*
 * Enum with two values, INCREMENT and DOUBLE, for choosing how a pool inflates.
 */
namespace SG
{
    public enum PoolInflationType
    {
        INCREMENT,
        DOUBLE
    }
}
