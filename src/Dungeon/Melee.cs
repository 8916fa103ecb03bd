/*
 * A monster attack made from template assault data, a primary weapon or a secondary weapon; each
 * Create copies the same four values from its source. AttackAvailable reports whether the attack
 * can be used against a target, UseAttack starts the cooldown and hands the attack to the actor,
 * and ProcessTurn moves the cooldown forward. Through AssaultInterface it supplies its assault
 * data, boost and animation to the assault handling code.
 */
namespace Dungeon
{
  /// <summary>
  /// Monster attack.
  /// </summary>
  public class Melee : AssaultInterface
  {
    public enum Available { READY, COOL_DOWN, TOO_FAR, NO_PLAYER }

    private AssaultData m_assault;
    private BoostData m_boost;
    private string m_animation;
    private bool m_showTrail;
    private AssaultCoolDown m_coolDown;

    /// <summary>
    /// Private so instances come only from Create, which always runs this cooldown reset.
    /// </summary>
    private Melee()
    {
      m_coolDown.Reset();
    }

    /// <summary>
    /// Null data is logged and gives a null melee, which callers check before adding it.
    /// </summary>
    public static Melee Create( MonsterMelee data )
    {
      Melee melee = null;
      if ( data != null )
      {
        melee = new Melee();
        melee.m_assault = data.assault;
        melee.m_boost = data.boost;
        melee.m_animation = data.animation;
        melee.m_showTrail = data.showTrail;
      }
      else
      {
        UnityEngine.Debug.LogError( "Melee monster data null" );
      }
      return melee;
    }

    public static Melee Create( PrimaryData data )
    {
      Melee melee = null;
      if ( data != null )
      {
        melee = new Melee();
        melee.m_assault = data.assault;
        melee.m_boost = data.boost;
        melee.m_animation = data.animation;
        melee.m_showTrail = data.showTrail;
      }
      else
      {
        UnityEngine.Debug.LogError( "Melee primary data null" );
      }
      return melee;
    }

    public static Melee Create( SecondaryData data )
    {
      Melee melee = null;
      if ( data != null )
      {
        melee = new Melee();
        melee.m_assault = data.assault;
        melee.m_boost = data.boost;
        melee.m_animation = data.animation;
        melee.m_showTrail = data.showTrail;
      }
      else
      {
        UnityEngine.Debug.LogError( "Melee secondary data null" );
      }
      return melee;
    }

    /// Monster melee name.
    public string name
    {
      get
      {
        return m_assault.name;
      }
    }

    /// <summary>
    /// Roll and damage data are computed for any player target, even while cooling down or out of
    /// range. Cooldown is checked before range. A target that is not a player gives empty data and
    /// NO_PLAYER.
    /// </summary>
    public Available AttackAvailable( Character actor, Attributes actorStats, Piece target, Attributes targetStats,
      out AssaultRollData rollData, out AssaultDamageData damageData )
    {
      if ( target != null && target is Player )
      {
        rollData = m_assault.CalculateAttack( this, actor.level, actorStats, targetStats );
        damageData = m_assault.damage.CalculateDamage( actorStats, m_boost, null, targetStats );

        if ( m_coolDown.cooling )
        {
          return Available.COOL_DOWN;
        }

        // Range uses path distance from the actor's map position to the target position.
        float distance = actor.mapPosition.PathDistanceTo( target.targetPosition );
        return m_assault.AssaultInRange( target, distance ) ? Available.READY : Available.TOO_FAR;
      }
      else
      {
        rollData = new AssaultRollData();
        damageData = new AssaultDamageData();
        return Available.NO_PLAYER;
      }
    }

    /// <summary>
    /// An invalid target or an active cooldown is logged and returns NONE; otherwise the cooldown
    /// starts before the actor handles the assault.
    /// </summary>
    public Piece.Action UseAttack( Character actor, Piece target )
    {
      if ( target == null || ! ( target is Player ) )
      {
        UnityEngine.Debug.LogError( "Melee target invalid: " + name );
      }
      else if ( m_coolDown.cooling )
      {
        UnityEngine.Debug.LogError( "Melee is cooling down: " + name );
      }
      else
      {
        m_coolDown.Start( m_assault.coolDown );
        return actor.HandleAssaultAction( target, this );
      }
      return Piece.Action.NONE;
    }

    /// <summary>
    /// Passes on the cooldown's result after reducing it by the turn's time.
    /// </summary>
    public bool ProcessTurn( float turnDeltaTime )
    {
      return m_coolDown.Reduce( turnDeltaTime );
    }

    //-------------
    // ASSAULT INTERFACE

    BoostData AssaultInterface.boostData
    {
      get
      {
        return m_boost;
      }
    }

    /// <summary>
    /// Monster melees have no skill boost at any level.
    /// </summary>
    AssaultSkill AssaultInterface.GetSkillBoost( int level )
    {
      return null;
    }

    AssaultData AssaultInterface.GetAssaultData( int level )
    {
      return m_assault;
    }

    /// <summary>
    /// Returns false with an empty animation and no trail when no animation name is set.
    /// </summary>
    bool AssaultInterface.GetAnimation( out string animation, out bool showTrail )
    {
      if ( ! string.IsNullOrEmpty( m_animation ) )
      {
        animation = m_animation;
        showTrail = m_showTrail;
        return true;
      }
      else
      {
        animation = string.Empty;
        showTrail = false;
        return false;
      }
    }

    void AssaultInterface.AssaultComplete()
    {
    }
  }
}
