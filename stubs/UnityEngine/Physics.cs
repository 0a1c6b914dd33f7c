// Stand-in for Unity's physics (the engine is not available here), plainly: no bodies move; every
// fixed step the colliders are tested for overlap and the trigger messages are sent.
using System;
using System.Collections.Generic;

namespace UnityEngine {

    public class Collider : Component {
        public bool isTrigger { get; set; }
    }

    public class SphereCollider : Collider {
        public float radius { get; set; } = 0.5f;

        internal bool Overlaps(SphereCollider other) {
            Vector3 d = transform.position - other.transform.position;
            float reach = WorldRadius() + other.WorldRadius();
            return d.x * d.x + d.y * d.y + d.z * d.z < reach * reach;
        }

        float WorldRadius() {
            // localScale is used as the world scale; Unity sizes the sphere by lossyScale, which
            // includes the parents' scales.
            Vector3 s = transform.localScale;
            return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
        }
    }

    public class Rigidbody : Component {
        public bool useGravity { get; set; } = true;
    }

    static class Physics {
        static HashSet<(SphereCollider, SphereCollider)> touching = new HashSet<(SphereCollider, SphereCollider)>();

        static bool Triggers(Collider a, Collider b) =>
            (a.isTrigger || b.isTrigger) && (a.GetComponent<Rigidbody>() != null || b.GetComponent<Rigidbody>() != null);

        /// <summary>
        /// OnTriggerEnter and OnTriggerExit go to the behaviours of both objects, each told of the
        /// other's collider.
        /// </summary>
        internal static void Step() {
            List<SphereCollider> colliders = new List<SphereCollider>();
            foreach (GameObject go in GameObject.all) {
                if (go.activeInHierarchy && go.GetComponent<SphereCollider>() is SphereCollider c) {
                    colliders.Add(c);
                }
            }
            HashSet<(SphereCollider, SphereCollider)> now = new HashSet<(SphereCollider, SphereCollider)>();
            for (int i = 0; i < colliders.Count; i++) {
                for (int j = i + 1; j < colliders.Count; j++) {
                    if (Triggers(colliders[i], colliders[j]) && colliders[i].Overlaps(colliders[j])) {
                        now.Add((colliders[i], colliders[j]));
                    }
                }
            }
            foreach ((SphereCollider a, SphereCollider b) in now) {
                if (!touching.Contains((a, b))) {
                    Tell(a, b, "OnTriggerEnter");
                    Tell(b, a, "OnTriggerEnter");
                }
            }
            foreach ((SphereCollider a, SphereCollider b) in touching) {
                if (!now.Contains((a, b)) && colliders.Contains(a) && colliders.Contains(b)) {
                    Tell(a, b, "OnTriggerExit");
                    Tell(b, a, "OnTriggerExit");
                }
            }
            touching = now;
        }

        static void Tell(Collider to, Collider other, string message) {
            foreach (Component c in to.gameObject.components.ToArray()) {
                if (c is MonoBehaviour) {
                    PlayerLoop.Send(c, message, other);
                }
            }
        }
    }
}
