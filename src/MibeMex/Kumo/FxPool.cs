/*
 * Emits particles by hand for registered FxEmitter components. Awake loads an FxPoolData asset
 * from Resources, instantiates one particle system per entry under this object and turns off each
 * system's own emission. Emitters register with the entry of their type. Each Update, for every
 * emitter, emits single particles at the system's rate until its next emission time is past the
 * current time, placing and aiming them from the emitter's world position. The pool sits in a
 * static field and Register creates it on demand; the asset stays cached statically when a pool is
 * destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MibeMex.Kumo
{
    public class FxPool : MonoBehaviour
    {

        /// <summary>
        /// Runtime state for one pool entry: the instantiated system, one EmitParams reused for all
        /// its particles, and parallel lists where lastEmmit[k] is the next emission time of
        /// registers[k].
        /// </summary>
        private class FxLinkerRunTime
        {
            public GameObject gameObject;
            public List<FxEmitter> registers;
            public ParticleSystem fxSystem;
            public ParticleSystem.EmitParams fxEmit;

            public List<float> lastEmmit;

            public FxLinkerRunTime(FxPoolData.FxLinker fx, GameObject obj)
            {
                lastEmmit = new List<float>();
                registers = new List<FxEmitter>();
                fxEmit = new ParticleSystem.EmitParams();

                gameObject = obj;
                fxSystem = gameObject.GetComponent<ParticleSystem>();

                // Colour, lifetime and size are sampled once here, so with a two-constant range
                // every particle of this system gets the same drawn value.
                fxEmit.startColor = GetMinMax(fxSystem.main.startColor);
                fxEmit.startLifetime = GetMinMax(fxSystem.main.startLifetime);
                fxEmit.startSize = GetMinMax(fxSystem.main.startSize);

                ParticleSystem.EmissionModule emit = fxSystem.emission;
                emit.enabled = false; // comme on gère l'émission, on désactive aussi dans l'autre sens celui du game object
            }

        }

        private static string RESOURCE_PATH = "FX/FxSetup";
        private static FxPool _instance;

        /// <summary>
        /// Static, so the loaded asset outlives a destroyed pool and is reused by InitInstance and
        /// later Awake calls.
        /// </summary>
        private static FxPoolData fxRessource;

        private FxLinkerRunTime[] fxPoolRuntime;


        void Awake()
        {
            // The newest pool replaces the static instance; Register, Unregister and InitInstance
            // only ever use that one.
            _instance = this;

            if(fxRessource == null)
                fxRessource = Resources.Load(RESOURCE_PATH, typeof(FxPoolData)) as FxPoolData;


            // Runtime entries line up by index with fxRessource.fxPool, which Register and
            // Unregister rely on when they match types.
            fxPoolRuntime = new FxLinkerRunTime[fxRessource.fxPool.Length];

            for (int i = 0; i < fxRessource.fxPool.Length; i++)
            {
                GameObject o = Instantiate(fxRessource.fxPool[i].fx, transform);
                fxPoolRuntime[i] = new FxLinkerRunTime(fxRessource.fxPool[i], o);
            }
        }

        /// <summary>
        /// Reads one number from a curve setting: the constant, a uniform draw between the two
        /// constants, or 1 with a logged error for any other mode.
        /// </summary>
        static float GetMinMax(ParticleSystem.MinMaxCurve minMax)
        {
            if (minMax.mode == ParticleSystemCurveMode.Constant) // Handling des différent type d'affichage
            {
                return minMax.constant;
            }
            else if (minMax.mode == ParticleSystemCurveMode.TwoConstants)
            {
                return Random.Range(minMax.constantMin, minMax.constantMax);
            }
            else {
                Debug.LogError("Mode " + minMax.mode + " pas encore gérrer.");
                return 1;
            }
               
        }
        /// <summary>
        /// Only a single fixed colour is supported; any other mode logs an error and falls back to
        /// magenta.
        /// </summary>
        static Color32 GetMinMax(ParticleSystem.MinMaxGradient minMax)
        {
            if (minMax.mode == ParticleSystemGradientMode.Color) // Handling des différent type d'affichage
            {
                return minMax.color;
            }
            else
            {
                Debug.LogError("Mode " + minMax.mode + " pas encore gérrer.");
                return Color.magenta;
            }
               
        }


        /// <summary>
        /// Rotates the emitter's direction from the world origin by angle degrees counter-clockwise
        /// and scales it by the negated start speed, so at angle 0 particles head toward the
        /// origin. Example: position (0,5), angle 90, speed 2 gives normalized (0,1), rotated to
        /// (-1,0), velocity (2,0).
        /// </summary>
        Vector2 GetVelocity(Vector3 position, ParticleSystem.MinMaxCurve velocity, float angle)
        {
            Vector2 normalPosion = position.normalized;

            float tempX = normalPosion.x * Mathf.Cos(angle * Mathf.Deg2Rad) - normalPosion.y * Mathf.Sin(angle * Mathf.Deg2Rad);
            float tempY = normalPosion.x * Mathf.Sin(angle * Mathf.Deg2Rad) + normalPosion.y * Mathf.Cos(angle * Mathf.Deg2Rad);

            return new Vector2(tempX, tempY) * -GetMinMax(velocity);
        }

        /// <summary>
        /// Circle adds a uniform offset inside a square of side twice the radius. SingleSidedEdge
        /// picks a point on a segment of half-length radius through the position, perpendicular to
        /// its direction from the origin when angle is 0. Any other shape returns the position
        /// unchanged.
        /// </summary>
        Vector2 GetPosition(Vector3 position, ParticleSystem.ShapeModule shape, float angle )
        {
            Vector2 output = position;

            if (shape.shapeType == ParticleSystemShapeType.Circle)
            {
                output += new Vector2(Random.Range(-shape.radius, shape.radius), Random.Range(-shape.radius, shape.radius));
            }
           else if (shape.shapeType == ParticleSystemShapeType.SingleSidedEdge)
            {
                Vector2 normalPosion = position.normalized;
                angle += 90;
                
                float tempX = normalPosion.x * Mathf.Cos(angle * Mathf.Deg2Rad) - normalPosion.y * Mathf.Sin(angle * Mathf.Deg2Rad);
                float tempY = normalPosion.x * Mathf.Sin(angle * Mathf.Deg2Rad) + normalPosion.y * Mathf.Cos(angle * Mathf.Deg2Rad);
                Vector2 offset =  new Vector2(tempX, tempY) * shape.radius;

                output = Vector2.Lerp(output - offset, output + offset, Random.Range(0f, 1f));
            }

            return output;
        }

        public void Update()
        {

            //! Generation des particules
            for (int i = 0; i < fxPoolRuntime.Length; i++)
            {
                ParticleSystem.EmissionModule emit = fxPoolRuntime[i].fxSystem.emission;

                for (int x = 0; x < fxPoolRuntime[i].registers.Count; x++)
                {
                    // This loop catches up after a slow frame. At rate 10 with the stored time t
                    // and Time.time t+0.35, it emits at t, t+0.1, t+0.2 and t+0.3 and stores
                    // t+0.4. A rate of 0 gives an infinite step, so that emitter fires once and
                    // then never again.
                    while (fxPoolRuntime[i].lastEmmit[x] <= Time.time)
                    {
                        // fxEmit is shared by every emitter of this entry, so position and
                        // velocity are overwritten before each Emit.
                        fxPoolRuntime[i].fxEmit.position = GetPosition(fxPoolRuntime[i].registers[x].transform.position,fxPoolRuntime[i].fxSystem.shape, 0);
                        fxPoolRuntime[i].fxEmit.velocity = GetVelocity(fxPoolRuntime[i].registers[x].transform.position, fxPoolRuntime[i].fxSystem.main.startSpeed, fxPoolRuntime[i].registers[x].angularCoef);

                        fxPoolRuntime[i].fxSystem.Emit(fxPoolRuntime[i].fxEmit, 1);
                        fxPoolRuntime[i].lastEmmit[x] += 1 / GetMinMax(fxPoolRuntime[i].fxSystem.emission.rateOverTime);

                    }

                }

            }
        }

        /// <summary>
        /// Adds the emitter to the first entry of its type, with its first emission due now. An
        /// emitter whose type has no entry is not stored.
        /// </summary>
        public static void Register(FxEmitter emitter) {
            if (_instance == null)
                InitInstance();

            for (int i = 0; i < _instance.fxPoolRuntime.Length; i++)
            {
                if (fxRessource.fxPool[i].type == emitter.fx)
                {
                    if (_instance.fxPoolRuntime[i].registers == null) {
                        _instance.fxPoolRuntime[i].registers = new List<FxEmitter>();
                    }
                    // The time goes in alongside the emitter at the same index, and the emitter
                    // fires on the next Update.
                    _instance.fxPoolRuntime[i].lastEmmit.Add(Time.time);
                    _instance.fxPoolRuntime[i].registers.Add(emitter);
                    break;
                }
            }
        }
        public static void Unregister(FxEmitter emitter)
        {
            if (_instance != null){
                for (int i = 0; i < _instance.fxPoolRuntime.Length; i++)
                {
                    if (fxRessource.fxPool[i].type == emitter.fx)
                    {
                        if (_instance.fxPoolRuntime[i].registers != null)
                        {
                            // The same index is removed from both lists to keep them aligned.
                            int index = _instance.fxPoolRuntime[i].registers.FindIndex(o => o == emitter);
                            _instance.fxPoolRuntime[i].registers.RemoveAt(index);
                            _instance.fxPoolRuntime[i].lastEmmit.RemoveAt(index);
                        }
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Builds a fresh object carrying the pool; Awake then instantiates the systems from the
        /// cached asset.
        /// </summary>
        private static void InitInstance()
        {
            GameObject o = new GameObject("@FxPool");
            if (fxRessource == null)
                fxRessource = Resources.Load(RESOURCE_PATH, typeof(FxPoolData)) as FxPoolData;


            o.AddComponent<FxPool>();
        }

        void OnDestroy()
        {
            // Clearing the static field lets the next Register build a new pool.
            _instance = null;
        }
    }

    /// <summary>
    /// Asset mapping each FxType to the particle system prefab the pool instantiates; Awake reads
    /// the one stored at FX/FxSetup under Resources.
    /// </summary>
    [CreateAssetMenu(fileName = "FxSetup")]
    public class FxPoolData : ScriptableObject
    { //! Structure de données pour un asset 
        [System.Serializable]
        public struct FxLinker
        {
            public FxType type;
            public GameObject fx;
        }

        public FxLinker[] fxPool;


    }
}
