/*
 * Simulates and draws one piece of flying debris. SetVectors places it, SetMoments gives
 * per-second linear and angular velocities, and update integrates them with gravity and ground
 * bounces. The type index selects the engine's junk mesh, texture and material arrays.
 */
namespace Tanks {
    using System;
    using Microsoft.DirectX;
    using Microsoft.DirectX.Direct3D;

    public class JunkObject {
        public Device device;
        public Vector3 mm;
        public Vector3 rm;
        public Vector3 pos;
        public Vector3 rot;
        public int t;
        public Engine eng;
        /// <summary>
        /// Copy of pos that is used for the render translation. It is refreshed only in SetVectors
        /// and the airborne branch of update, so ground clamps don't reach it.
        /// </summary>
        private float x;
        private float y;
        private float z;
        public float totallifetime = 10f;
        public float lifetime = 0f;
        public bool smoker = false;

        public JunkObject(Engine engine, int type) {
            this.device = engine.dev;
            this.eng = engine;
            this.t = type;
        }

        public void SetVectors(Vector3 position, Vector3 rotation) {
            this.pos = position;
            this.x = pos.X;
            this.y = pos.Y;
            this.z = pos.Z;
            this.rot = rotation;
        }

        public void SetMoments(Vector3 movemoment, Vector3 rotatemoment) {
            this.mm = movemoment;
            this.rm = rotatemoment;
        }

        public void render() {
            // Overwrites the engine's shared mW, applying X, Y, then Z rotation before
            // translation.
            eng.mW = Matrix.RotationX(rot.X)*Matrix.RotationY(rot.Y)*Matrix.RotationZ(rot.Z);
            eng.mW *= Matrix.Translation(x,y,z);
            device.Transform.World = eng.mW;
            eng.renderMesh(ref eng.junkMesh[t], eng.junkTex[t], eng.junkMat[t]);
            if (smoker && pos.Y > 0.3)
                eng.CreateParticle(x, y, z, new Vector3(), 3, 250, 2, 0.5f);
        }

        public void update(Double time) {
            lifetime += (float)time;
            Vector3 a = mm;
            Vector3 b = rm;
            // These are scaled copies, so mm and rm stay per-second rates, e.g. mm.Y -5 with time
            // 0.1 gives a step of -0.5.
            b.Scale((float)time);
            a.Scale((float)time);
            if (pos.Y <= 0.1) {
                // A bounce scales the Y velocity, e.g. -5 becomes 1.5. Y 0.11 lets the next update
                // take the airborne branch. Slower landings rest at 0 and stop moving.
                if (mm.Y < -2f) {
                    pos.Y = 0.11f;
                    mm.Scale(0.3f);
                    rm.Scale(0.5f);
                    mm.Y = -mm.Y;
                } else {
                    pos.Y = 0;
                }
            } else {
                // Gravity changes mm only after a was taken, so it affects the next step.
                mm.Y -= eng.gravity * (float)time;
                pos.Add(a);
                x = pos.X;
                y = pos.Y;
                z = pos.Z;
                rot.Add(b);
            }
        }
    }
}
