/*
 * Empty MonoBehaviour holding no fields, methods or behaviour.
 */
using CryingSuns.Dialogs;
using CryingSuns.Exploration;
using CryingSuns.Navigation;
using TMPro;
using UnityEngine;

namespace CryingSuns.Exploration
{
    public class SystemViewDebug : MonoBehaviour
    {

    }
}
