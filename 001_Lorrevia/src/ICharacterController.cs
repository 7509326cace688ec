/*
 * Declares one read-only float property, Speed, for character controllers to expose.
 */
using UnityEngine;

public interface ICharacterController
{
	float Speed
	{
		get;
	}
}
