/*
 * Plain data holder for a named moving transform with speed and active flag.
 */
using UnityEngine;

public class RunningRoles 
{
	public string name;
	public Transform trans;
	public float speed;
	public bool bActive=false;
}
