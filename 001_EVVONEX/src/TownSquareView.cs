using System.Collections.Generic;
using UnityEngine;
using EVVONEX.PELMEVEL.RPG;

/// <summary>
/// The town square scene: some of the player's summoned heroes stroll along its waypoint paths,
/// each starting a path again when it finishes one.
/// </summary>
public class TownSquareView : MonoBehaviour
{
    public float CharacterWalkSpeed = 1f;
    public int MaxCharacters = 4;
    public string[] IdleAnimNames = { "idle" };
    public string[] WalkAnimNames = { "walk" };
    public WaypointPath[] Paths;

    readonly List<TownSquareCharacter> _characters = new List<TownSquareCharacter>();

    void Start()
    {
        if (Paths == null || Paths.Length == 0)
            return;
        foreach (var rpgChar in EVVONEX.Hammer.Hammer.Sim.Player.RPGCharacters.Values)
        {
            if (_characters.Count >= MaxCharacters)
                break;
            if (!rpgChar.Summoned)
                continue;
            var character = new TownSquareCharacter();
            character.Setup(rpgChar, gameObject, IdleAnimNames, WalkAnimNames, PathFor(_characters.Count), OnPathFinished, this);
            character.ResetPath(PathFor(_characters.Count));
            _characters.Add(character);
        }
    }

    List<WaypointPathPoint> PathFor(int index_)
    {
        var points = new List<WaypointPathPoint>();
        foreach (var c in Paths[index_ % Paths.Length].GetWaypoints())
        {
            var point = c.GetComponent<WaypointPathPoint>();
            if (point != null)
                points.Add(point);
        }
        return points;
    }

    readonly List<TownSquareCharacter> _finished = new List<TownSquareCharacter>();

    // The character puts itself away after this returns, so its next walk starts after its update.
    void OnPathFinished(TownSquareCharacter character_)
    {
        _finished.Add(character_);
    }

    void Update()
    {
        foreach (var character in _characters)
            character.Update(Time.deltaTime);
        foreach (var character in _finished)
            character.ResetPath(PathFor(Random.Range(0, Paths.Length)));
        _finished.Clear();
    }

    void OnDestroy()
    {
        foreach (var character in _characters)
            character.Cleanup();
        _characters.Clear();
    }
}
