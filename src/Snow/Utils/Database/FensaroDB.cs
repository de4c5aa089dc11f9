/*
 * Empty class with only a parameterless constructor; it stores no data and has no behaviour.
 */
using UnityEngine;

namespace Snow.Utils.Database
{    
    public class FensaroDB
    {
        public FensaroDB()
        {
        }
    }
}
