/*
 * Holds the state of one jig prompt round and answers the Acquire calls a jig makes from its
 * sampler. Every Acquire overload first returns the stored m_result once m_bDone is set. Otherwise
 * the convenience overloads build a matching options object and pass it to the overload that takes
 * options. The point and distance overloads that take options store them in m_options, link them
 * back to this instance, and build their result from m_currentPt rather than from new user input.
 * DoSampler runs the jig's Sampler with this object and, for an EntityJig, calls Update on an OK
 * status.
 */
using Teigha.Geometry;
using System;
using System.Runtime.InteropServices;
namespace Teigha.EditorInput
{
   using Teigha.EditorServices;
   using msclr;
   //C++/CLI: Class JigPrompts
   public sealed partial class JigPrompts 
   {
      internal string m_message;
      internal KeywordCollection m_keywords;
      /// <summary>
      /// Cursor point for the current sample; the point and distance results are computed from it.
      /// </summary>
      internal Point3d m_currentPt;
      internal JigPromptOptions m_options;
      internal Jig m_Jig;
      internal JigAcquireMode m_mode; 
      /// <summary>
      /// When set, every Acquire call short-circuits to m_result without touching m_options.
      /// </summary>
      internal bool m_bDone;
      internal PromptResult m_result; 
      public PromptResult AcquireString() 
      {
         // Once the round is done, repeated calls return the same stored result object.
         if( m_bDone )
            return m_result;
         JigPromptStringOptions opts = new JigPromptStringOptions();
         return AcquireString(opts);
      }
      public PromptResult AcquireString(string message) 
      {
         if( m_bDone )
            return m_result;
         JigPromptStringOptions opts = new JigPromptStringOptions(message);
         return AcquireString(opts);
      }
      public PromptResult AcquireString(string messageAndKeywords, string globalKeywords) 
      {
         if( m_bDone )
            return m_result;
         // This overload records the string mode before delegating; the other two string overloads
         // leave m_mode as it was.
         m_mode = JigAcquireMode.AcquireString;
         JigPromptStringOptions opts = new JigPromptStringOptions(messageAndKeywords, globalKeywords);
         return AcquireString(opts);
      }
      public PromptDoubleResult AcquireAngle()
      {
         // The stored result is cast to PromptDoubleResult, so it must have been created as one or
         // the cast throws InvalidCastException.
         if( m_bDone )
            return (PromptDoubleResult) m_result;
         JigPromptAngleOptions opts = new JigPromptAngleOptions();
         return AcquireAngle(opts);
      }
      public PromptDoubleResult AcquireAngle(string message)
      {
         if( m_bDone )
            return (PromptDoubleResult) m_result;
         JigPromptAngleOptions opts = new JigPromptAngleOptions(message);
         return AcquireAngle(opts);
      }
      public PromptDoubleResult AcquireAngle(string messageAndKeywords, string globalKeywords)
      {
         if( m_bDone )
            return (PromptDoubleResult) m_result;
         JigPromptAngleOptions opts = new JigPromptAngleOptions(messageAndKeywords, globalKeywords);
         return AcquireAngle(opts);
      }
      public PromptDoubleResult AcquireDistance()
      {
         if( m_bDone )
            return (PromptDoubleResult) m_result;
         JigPromptDistanceOptions opts = new JigPromptDistanceOptions();
         return AcquireDistance(opts);
      }
      public PromptDoubleResult AcquireDistance(JigPromptDistanceOptions options)
      {
         if( m_bDone )
            return (PromptDoubleResult) m_result;
         // Storing the options is what lets GetMessage, GetKeywords, GetBasePoint and HasBasePoint
         // answer for the latest prompt.
         m_options = options;
         // Back-link from the options to this prompts object, the same link SetPrompts creates.
         options.m_prompts = this;
         double result = 0;
         JigPromptDistanceOptions opts = (JigPromptDistanceOptions) m_options;
         // Without a base point the result stays 0. With base point (0,0,0) and current point
         // (3,4,0) the result is 5.
         if( opts.UseBasePoint )
         {
             Point3d pt = opts.BasePoint;
            result = pt.DistanceTo(m_currentPt);
         }
         // The status is always OK and the string value null; DefaultValue is not consulted.
         return new PromptDoubleResult(PromptStatus.OK, null, result);
      }
      public PromptDoubleResult AcquireDistance(string message)
      {
         if( m_bDone )
            return (PromptDoubleResult) m_result;
         JigPromptDistanceOptions opts = new JigPromptDistanceOptions(message);
         return AcquireDistance(opts);
      }
      public PromptDoubleResult AcquireDistance(string messageAndKeywords, string globalKeywords)
      {
         if( m_bDone )
            return (PromptDoubleResult) m_result;
         JigPromptDistanceOptions opts = new JigPromptDistanceOptions(messageAndKeywords, globalKeywords);
         return AcquireDistance(opts);
      }
      public PromptPointResult AcquirePoint()
      {
         if( m_bDone )
            return (PromptPointResult) m_result;
         JigPromptPointOptions opts = new JigPromptPointOptions();
         return AcquirePoint(opts);
      }
      public PromptPointResult AcquirePoint(JigPromptPointOptions options)
      {
         if( m_bDone )
            return (PromptPointResult) m_result;
         m_mode = JigAcquireMode.AcquirePoint;
         m_options = options;
         options.m_prompts = this;
         // Returns the current cursor point unchanged; neither the base point nor DefaultValue
         // alters it.
         return new PromptPointResult(PromptStatus.OK, null, m_currentPt);
      }
      public PromptPointResult AcquirePoint(string message)
      {
         if( m_bDone )
            return (PromptPointResult) m_result;
         JigPromptPointOptions opts = new JigPromptPointOptions(message);
         return AcquirePoint(opts);
      }
      public PromptPointResult AcquirePoint(string messageAndKeywords, string globalKeywords)
      {
         if( m_bDone )
            return (PromptPointResult) m_result;
         JigPromptPointOptions opts = new JigPromptPointOptions(messageAndKeywords, globalKeywords);
         return AcquirePoint(opts);
      }
      internal string GetMessage()
      {
         // Throws NullReferenceException if no Acquire call has stored options yet.
         return m_options.Message;
      }
      internal KeywordCollection GetKeywords()
      {
         return m_options.Keywords;
      }
      internal Point3d GetBasePoint()
      {
         // A zero point is returned whenever no base point applies.
         var empty = new Point3d();
         if( m_options != null )
         {
             // The comparison is by exact type, so distance options never match here: a distance
             // prompt yields the zero point even with UseBasePoint set.
             Type type = m_options.GetType();
            if( type == typeof( JigPromptPointOptions ) )
            {
               JigPromptPointOptions opts = (JigPromptPointOptions) m_options;
               if( opts.UseBasePoint )
                  return opts.BasePoint;
            }
            else if( type == typeof( JigPromptAngleOptions ) )
            {
               JigPromptAngleOptions opts = (JigPromptAngleOptions) m_options;
               if( opts.UseBasePoint )
                  return opts.BasePoint;
            }
         }
         return  empty;
      }
      [return: MarshalAsAttribute(UnmanagedType.U1)]
      internal bool HasBasePoint()
      {
         // Before any Acquire call there are no options, so there is no base point.
         if( m_options == null )
            return false;
         Type type = m_options.GetType();
         if( type == typeof( JigPromptPointOptions ) )
         {
            JigPromptPointOptions opts = (JigPromptPointOptions) m_options;
            return opts.UseBasePoint;
         }
         else if( type == typeof( JigPromptAngleOptions ) )
         {
            JigPromptAngleOptions opts = (JigPromptAngleOptions) m_options;
            return opts.UseBasePoint;
         }
         // String and distance options fall through to false.
         return false;
      }
      internal void DoSampler()
      {
         // The jig samples through this object, so its Acquire calls see m_currentPt and m_bDone
         // as they are now.
         SamplerStatus status = m_Jig.Sampler(this);
         if( m_Jig.JigType() == typeof( EntityJig ) )
         {
            // Update runs only when JigType reports EntityJig and the sampler returned OK; any
            // other status leaves the entity unchanged.
            if( status == SamplerStatus.OK )
               ((EntityJig) m_Jig).Update();
         }
      }
   }
}
