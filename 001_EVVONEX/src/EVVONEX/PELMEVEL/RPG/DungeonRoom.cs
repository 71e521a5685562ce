/*
 * Runs a dungeon room as a chain of encounters driven by events. Start announces the room, builds
 * its socket objects and calls NextEncounter, which keeps EncounterIndex and CurrentEncounter and
 * starts the next Encounter. An Encounter spawns its enemies and, whenever a character dies,
 * checks whether any Character child is still alive; when none is, it publishes encounter_finish,
 * which the room receives in OnEvent and answers by removing that encounter and starting the next,
 * until the list runs out and the room finishes.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Events;
using EVVONEX.PELMEVEL.RPG.Generated;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// The live room of a dungeon: it makes its socket objects, runs its encounters one after
	/// the other and, when the last is over, publishes "room_finish" to its dungeon.
	/// </summary>
	public class DungeonRoom : SimObject
	{
		/// <summary>
		/// Starts at -1 so the first NextEncounter moves it to 0.
		/// </summary>
		public int EncounterIndex = -1;
		public Encounter CurrentEncounter;

		public DungeonRoom()
		{
		}

		public DungeonRoom(GeneratedDungeonRoom generated_, Dungeon dungeon_, int index_)
			: base(generated_, null, dungeon_, null, new Dictionary<string, object> { { "room_index", index_ } })
		{
		}

		public override string ScriptName { get { return "room"; } }

		GeneratedDungeonRoom GeneratedRoom { get { return (GeneratedDungeonRoom)Generated; } }

		public void Start()
		{
			Sim.Publish(new NamedEvent("room_start", "room", this), this, Parent);
			DispatchAction("room_start");
			var sockets = GeneratedRoom.SocketObjects;
			for (int i = 0; sockets != null && i < sockets.Count; i++)
			{
				var character = sockets[i] as GeneratedCharacter;
				// Entries of type GeneratedCharacter become Characters and any other entry a plain
				// SimObject; the new objects are not kept in fields here.
				if (character != null) new Character(character, this);
				else new SimObject(sockets[i], null, this);
			}
			NextEncounter();
		}

		void NextEncounter()
		{
			if (CurrentEncounter != null)
			{
				CurrentEncounter.RemoveFromSim();
				CurrentEncounter = null;
			}
			var encounters = GeneratedRoom.Encounters;
			EncounterIndex++;
			// A null list or an index past the end finishes the room; with two encounters, the
			// third call reaches index 2 and finishes.
			if (encounters != null && EncounterIndex < encounters.Count)
			{
				// CurrentEncounter is set before Start because an encounter with no enemies
				// finishes inside Start, and the room only advances on a finish from the encounter
				// it holds as current.
				CurrentEncounter = new Encounter(encounters[EncounterIndex], this);
				CurrentEncounter.Start();
			}
			else
			{
				DispatchAction("room_finish");
				Sim.Publish(new NamedEvent("room_finish", "room", this), this, Parent);
			}
		}

		protected override void InitEventHandlers(Dictionary<string, object> initParams_, bool create_)
		{
			base.InitEventHandlers(initParams_, create_);
			Sim.AddSubscriber("encounter_finish", this, this);
		}

		public override void OnEvent(IEventScope[] scopes_, Event event_)
		{
			base.OnEvent(scopes_, event_);
			// Only a finish from the current encounter advances, so any other encounter_finish the
			// room receives is ignored.
			if (event_.Name == "encounter_finish" && event_.ScriptGetOrDefault<Encounter>("encounter", null) == CurrentEncounter)
			{
				NextEncounter();
			}
		}
	}

	/// <summary>
	/// A fight in a room: its enemies are spawned at Start; when none is left alive it publishes
	/// "encounter_finish".
	/// </summary>
	public class Encounter : SimObject
	{
		public Encounter()
		{
		}

		public Encounter(GeneratedEncounter generated_, DungeonRoom room_) : base(generated_, null, room_)
		{
		}

		public override string ScriptName { get { return "encounter"; } }

		public void Start()
		{
			var enemies = ((GeneratedEncounter)Generated).Enemies;
			for (int i = 0; enemies != null && i < enemies.Count; i++)
			{
				new Character(enemies[i], this, new Dictionary<string, object> { { "is_ally", false } });
			}
			Sim.Publish(new NamedEvent("encounter_start", "encounter", this), this, Parent);
			DispatchAction("encounter_start");
			// Checked once here so an encounter without living enemies finishes at once.
			CheckFinished();
		}

		protected override void InitEventHandlers(Dictionary<string, object> initParams_, bool create_)
		{
			base.InitEventHandlers(initParams_, create_);
			Sim.AddSubscriber("character_died", this, this);
		}

		public override void OnEvent(IEventScope[] scopes_, Event event_)
		{
			base.OnEvent(scopes_, event_);
			if (event_.Name == "character_died") CheckFinished();
		}

		void CheckFinished()
		{
			foreach (var child in Children)
			{
				var character = child as Character;
				// Children that are not Characters are ignored, and one living Character of either
				// side keeps the encounter open.
				if (character != null && !character.IsDead) return;
			}
			DispatchAction("encounter_finish");
			Sim.Publish(new NamedEvent("encounter_finish", "encounter", this), this, Parent);
		}
	}
}
