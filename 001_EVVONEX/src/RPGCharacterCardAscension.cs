/*
 * Unity component whose Start and Update callbacks have empty bodies.
 */
using UnityEngine;

public class RPGCharacterCardAscension : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
    }
}
