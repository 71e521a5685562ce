/*
 * Integer channel IDs named by purpose, numbered 0 through 12 with no gaps or repeats.
 */
using EVVONEX;
using EVVONEX.Core;
using UnityEngine;
using EVVONEX.Core.BFScript;
using System.Runtime.CompilerServices;

	/// <summary>
	/// Each constant is a compile-time int, so changing a value changes every index that refers to
	/// it.
	/// </summary>
	public static class Channels {
	public const int UXState = 0;
	public const int SimEvents = 1;
	public const int SimCommands = 2;
	public const int Temp = 3;
	public const int Sound = 4;
	public const int Server = 5;
	public const int Warnings = 6;
	public const int Orbs = 7;
	public const int Stats = 8;
	public const int UI = 9;
	public const int Combat = 10;
	public const int Purchase = 11;
	public const int Ads = 12;
	}
