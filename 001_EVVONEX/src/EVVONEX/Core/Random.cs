using System;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;

namespace EVVONEX.Core{

  /// <summary>
  /// A deterministic, serializable random source, so a saved game rolls the same.
  /// </summary>
  public class Random : IBFSerializable{
    protected long _currentSeed;

    public Random() : this(DateTime.UtcNow.Ticks){
    }

    public Random(long seed_){
      _currentSeed = seed_;
    }

    /// <summary>
    /// Steps the seed (a 48-bit linear congruential generator) and returns its top 32 bits;
    /// every draw goes through here.
    /// </summary>
    protected virtual int AdvanceSeed(){
      _currentSeed = (_currentSeed * 0x5DEECE66DL + 0xBL) & ((1L << 48) - 1);
      return (int)(_currentSeed >> 16);
    }

    private ulong Next(){
      return ((ulong)(uint)AdvanceSeed() << 32) | (uint)AdvanceSeed();
    }

    /// <summary>
    /// A non-negative int.
    /// </summary>
    public int Int(){
      return AdvanceSeed() & int.MaxValue;
    }

    /// <summary>
    /// A number in [min_, max_).
    /// </summary>
    public FixedPointNumber Range(FixedPointNumber min_, FixedPointNumber max_){
      var span = max_.Raw - min_.Raw;
      return span <= 0 ? min_ : FixedPointNumber.CreateRaw(min_.Raw + (long)(Next() % (ulong)span));
    }

    /// <summary>
    /// Picks an index with probability proportional to its weight; -1 when no weight is positive.
    /// </summary>
    public int Weights(FixedPointNumber[] weights_){
      long total = 0;
      for (int i = 0; i < weights_.Length; i++){
        total += System.Math.Max(0L, weights_[i].Raw);
      }
      if (total <= 0){
        return -1;
      }
      var roll = (long)(Next() % (ulong)total);
      for (int i = 0; i < weights_.Length; i++){
        roll -= System.Math.Max(0L, weights_[i].Raw);
        if (roll < 0){
          return i;
        }
      }
      return -1;
    }

    public byte VERSION { get { return 0; } }

    public void Serialize(IBFMemberSerializer s){
      s.SerializeMember("seed", _currentSeed);
    }

    public void Deserialize(byte version_, string member_, object value_){
      switch (member_){
        case "seed": _currentSeed = Convert.ToInt64(value_); break;
        default: throw new InvalidOperationException("unexpected member '" + member_ + "'");
      }
    }

    public void PreObjectSerialize(){
    }

    public void PostObjectDeserialize(){
    }

    public bool MemberDeserializationError(string member_, Exception exception_){
      return false;
    }
  }
}
