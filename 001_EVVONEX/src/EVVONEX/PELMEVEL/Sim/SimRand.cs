/*
 * Supplies random numbers for a simulation and refuses to draw or reseed unless that simulation
 * reports that random changes are currently valid. It extends the core Random and adds its
 * simulation reference to the binary serialization, passing all other members to the base class.
 */
using System;
using EVVONEX.Core;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.Sim
{
	public class SimRand : EVVONEX.Core.Random, IBFSerializable, IBFSerializablePackageID
	{
		#region Fields

		/// <summary>
		/// Stays null after the parameterless constructor until deserialization sets it; UpdateSeed
		/// and AdvanceSeed read it without a null check.
		/// </summary>
		private Simulation _sim;

		#endregion

		#region Constructors

		public SimRand() : base() { }
		public SimRand( Simulation sim_, long seed_ = 0L ) : base( seed_ )
		{
			if ( sim_ == null )
			{
				throw new ArgumentNullException( "sim_" );
			}

			_sim = sim_;
		}

		#endregion

		#region IBFSerializable implementation

		public byte VERSION => 0;

		string IBFSerializablePackageID.PackageID => null;

		public void Serialize( IBFMemberSerializer serializer_ )
		{
			base.Serialize( serializer_ );

			// Skipped when no simulation is attached, so a later Deserialize leaves _sim null.
			if ( _sim != null )
			{
				serializer_.SerializeMember( nameof( _sim ), _sim );
			}
		}

		public void Deserialize( byte version_, string member_, object value_ )
		{
			// Only _sim is handled here; every other member name goes to the base class.
			switch ( member_ )
			{
				case nameof( _sim ):
					_sim = (Simulation)value_;
					break;

				default:
					base.Deserialize( version_, member_, value_ );
					break;
			}
		}

		#endregion

		#region Sim methods

		public void UpdateSeed( long newSeed_ )
		{
			if ( !_sim.RandChangesAreValid )
			{
				throw new RandAdvanceException( "Sim is in a state where changing Random is invalid." );
			}

			// Writes the base seed field directly rather than going through AdvanceSeed.
			_currentSeed = newSeed_;
		}

		#endregion

		#region Random overrides

		protected override int AdvanceSeed()
		{
			// Every draw passes through this gate, so drawing at the wrong moment throws instead
			// of silently changing the sequence.
			if ( !_sim.RandChangesAreValid )
			{
				throw new RandAdvanceException( "Sim is in a state where calling Random is invalid." );
			}

			return base.AdvanceSeed();
		}

		#endregion

		#region Types

		public class RandAdvanceException : Exception
		{
			public RandAdvanceException( string message_ ) : base( message_ ) { }
		}

		#endregion
	}
}
