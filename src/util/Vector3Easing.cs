/*
 * Eases a Vector3 by running three separate ValueEasing instances, one per axis, all sharing the
 * same duration and easing. Increase advances every axis by the same delta and only then rebuilds
 * Current.
 */
using UnityEngine;

namespace aldetor.util
{
 public class Vector3Easing
 {
  //	PUBLIC -------------------------------------------------------------------
  public Vector3Easing(
   Vector3 _from
   ,Vector3 _to
   ,float _duration
   ,SplineEasing _easing
  ) {
   x = new ValueEasing(
    _from.x
    ,_to.x
    ,_duration
    ,_easing
   );
   y = new ValueEasing(
    _from.y
    ,_to.y
    ,_duration
    ,_easing
   );
   z = new ValueEasing(
    _from.z
    ,_to.z
    ,_duration
    ,_easing
   );
  }
  
  
  public Vector3Easing(
   Vector3 _from
   ,Vector3 _to
   ,float _duration
   ,EasingEquationDelegate _easingEquation
  ) {
   x = new ValueEasing(
    _from.x
    ,_to.x
    ,_duration
    ,_easingEquation
   );
   y = new ValueEasing(
    _from.y
    ,_to.y
    ,_duration
    ,_easingEquation
   );
   z = new ValueEasing(
    _from.z
    ,_to.z
    ,_duration
    ,_easingEquation
   );
  }
  
  
  public Vector3 Current{
   get{return current;}
  }
  
  
  /// <summary>
  /// Only x is checked; this works because all axes share a duration and are always advanced
  /// together.
  /// </summary>
  public bool EndReached{
   get{return x.EndReached;}
  }
  
  
  public void Increase(float _delta)
  {
   x.Increase(_delta);
   y.Increase(_delta);
   z.Increase(_delta);
   current=new Vector3(
    x.Current
    ,y.Current
    ,z.Current
   );
  }
  //	PRIVATE ------------------------------------------------------------------
  ValueEasing x;
  ValueEasing y;
  ValueEasing z;
  
  /// <summary>
  /// Stays the zero vector until the first Increase call, even though the constructors set a start
  /// value.
  /// </summary>
  Vector3 current;  
 }
}
