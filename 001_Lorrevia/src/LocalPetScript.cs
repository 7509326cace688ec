/*
 * Pet script variant whose IsRemote always reports false.
 */
using UnityEngine;

public class LocalPetScript : PetScript
{
    public override bool IsRemote => false;
}
