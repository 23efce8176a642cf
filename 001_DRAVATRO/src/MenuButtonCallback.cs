/*
 * Exposes an integer-taking button callback whose body does nothing.
 */
using UnityEngine;
using DRAVATRO;

public class MenuButtonCallback : MonoBehaviour
{
    public void EnableMenuButton(int _type)
    {
    }
}
