/*
 * Loads and names the eight animation clips for an enemy model. Each clip's resource name is a
 * prefix looked up from the model id, followed by a two-digit action code. The same names are
 * exposed through GetAnimationPath so the clips can be listed without an instance. When the attack
 * clip begins, a sound is played based on TypeId, which Enemy sets after loading the model.
 */
using UnityEngine;
using System.Collections.Generic;
namespace Island.Quest
{
  public class EnemyAnimation : Animation
  {
    public int ModelId { get; set; }

    public int TypeId { get; set; }

    /// <summary>
    /// These action codes are also the names the clips are registered under, so Play("05") plays
    /// the attack clip.
    /// </summary>
    public const string Walk = "01";
    public const string Run = "02";
    public const string RotateRight = "03";
    public const string RotateLeft = "04";
    public const string Attack = "05";
    public const string Die = "06";
    public const string Damage = "07";
    public const string Idle = "08";

    /// <summary>
    /// Several model ids share one prefix. For example, 100101 and 101401 both map to "2001", so
    /// those models share the same clips.
    /// </summary>
    private static Dictionary<int, string> animationById = new Dictionary<int, string>{
      { 100101, "2001"},
      { 100201, "2002"},
      { 100301, "2003"},
      { 100401, "2004"},
      { 100501, "2005"},
      { 100601, "2006"},
      { 100701, "2007"},
      { 100801, "2008"},
      { 100901, "2009"},
      { 101001, "2010"},
      { 101101, "2011"},
      { 101201, "2012"},
      { 101301, "2013"},
      { 101401, "2001"},
      { 101501, "2002"},
      { 101601, "2003"},
      { 101701, "2004"},
      { 101801, "2005"},
      { 101901, "2006"},
      { 102001, "2007"},
      { 102101, "2008"},
      { 102201, "2009"},
      { 102301, "2010"},
      { 102401, "2011"},
      { 102501, "2012"},
      { 102601, "2013"},
      { 102701, "2001"},
      { 102801, "2002"},
      { 102901, "2003"},
      { 103001, "2004"},
      { 103101, "2005"},
      { 103201, "2006"},
      { 103301, "2007"},
      { 103401, "2008"},
      { 103501, "2009"},
      { 103601, "2010"},
      { 103701, "2011"},
      { 103801, "2012"},
      { 103901, "2013"},
      { 104001, "2001"},
      { 104101, "2002"},
      { 104201, "2003"},
      { 104301, "2004"},
      { 104401, "2005"},
      { 104501, "2006"},
      { 104601, "2007"},
      { 104701, "2008"},
      { 104801, "2009"},
      { 104901, "2010"},
      { 105001, "2011"},
      { 105101, "2012"},
      { 105201, "2013"}
    };

    public override void LoadResources()
    {
      // Expects ModelId to be set first. Enemy sets it right after AddComponent, in Load3DModel.
      base.LoadResources();

      this.myAnimation.AddClip(Pool.LoadFromBundle<AnimationClip>("Animations/Quest/Enemies/" + getAnimationId(this.ModelId, Walk)), Walk);
      this.myAnimation.AddClip(Pool.LoadFromBundle<AnimationClip>("Animations/Quest/Enemies/" + getAnimationId(this.ModelId, Run)), Run);
      this.myAnimation.AddClip(Pool.LoadFromBundle<AnimationClip>("Animations/Quest/Enemies/" + getAnimationId(this.ModelId, RotateRight)), RotateRight);
      this.myAnimation.AddClip(Pool.LoadFromBundle<AnimationClip>("Animations/Quest/Enemies/" + getAnimationId(this.ModelId, RotateLeft)), RotateLeft);
      this.myAnimation.AddClip(Pool.LoadFromBundle<AnimationClip>("Animations/Quest/Enemies/" + getAnimationId(this.ModelId, Attack)), Attack);
      this.myAnimation.AddClip(Pool.LoadFromBundle<AnimationClip>("Animations/Quest/Enemies/" + getAnimationId(this.ModelId, Die)), Die);
      this.myAnimation.AddClip(Pool.LoadFromBundle<AnimationClip>("Animations/Quest/Enemies/" + getAnimationId(this.ModelId, Damage)), Damage);
      this.myAnimation.AddClip(Pool.LoadFromBundle<AnimationClip>("Animations/Quest/Enemies/" + getAnimationId(this.ModelId, Idle)), Idle);

    }

    protected override void Begin()
    {
      base.Begin();
      // Only the attack clip triggers a sound here. For type 3008 nothing plays, and type ids not
      // in the switch are ignored.
      if (PlayingName == Attack)
      {
        switch (TypeId)
        {
          case 3001:
            SoundManager.Instance.PlaySE("Sounds/Quest/SE/52");
            break;
          case 3005:
            SoundManager.Instance.PlaySE("Sounds/Quest/SE/55");
            break;
          case 3007:
            SoundManager.Instance.PlaySE("Sounds/Quest/SE/58");
            break;
          case 3004:
            SoundManager.Instance.PlaySE("Sounds/Quest/SE/61");
            break;
          case 3008:
            break;
        }
      }
    }

    public static string[] GetAnimationPath(int model_id)
    {
      // Lists the eight clips in the same order and with the same paths that LoadResources loads.
      return new string[] {
        "Animations/Quest/Enemies/" + getAnimationId(model_id, Walk),
        "Animations/Quest/Enemies/" + getAnimationId(model_id, Run),
        "Animations/Quest/Enemies/" + getAnimationId(model_id, RotateRight),
        "Animations/Quest/Enemies/" + getAnimationId(model_id, RotateLeft),
        "Animations/Quest/Enemies/" + getAnimationId(model_id, Attack),
        "Animations/Quest/Enemies/" + getAnimationId(model_id, Die),
        "Animations/Quest/Enemies/" + getAnimationId(model_id, Damage),
        "Animations/Quest/Enemies/" + getAnimationId(model_id, Idle),
      };
    }

    private static string getAnimationId(int model_id, string animation)
    {
      // Traced: model 100101 with Walk gives "2001" + "01" = "200101". A model id missing from the
      // table throws KeyNotFoundException.
      return animationById[model_id] + animation;
    }
  }
}
