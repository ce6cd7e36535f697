/*
 * Declares a Main_UI enum whose single member is fixed at 100000.
 */
using UnityEngine;

namespace Main_UI
{
    public enum Start
    {
        Start = 100000,
        
    }
    
}
