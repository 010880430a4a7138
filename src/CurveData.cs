/*
 * Serializable pairing of a curve id with its variable set.
 */
using System;
using Catastrophe.Consts;
using UnityEngine;

[Serializable]
public class CurveData
{
	public string id;
	public Curve.VariableSet variables;
}
