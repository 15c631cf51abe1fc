/*
 * Animators that add random wandering to a scene node. At random intervals Update picks new target
 * offsets for position, rotation and scale, then eases the current values toward them. Apply adds
 * the current offsets to the node's position and rotation and multiplies its scale. The C2 variant
 * eases through an intermediate stage, and the smoother C2 variant only eases, leaving the targets
 * to whoever sets them.
 */
using System;

namespace Syvidor.Demo.Legacy {
    public class SpasselAnimator : Animator {
        /// <summary>
        /// Per-channel random ranges; a zero range turns off target picking and easing for that
        /// channel.
        /// </summary>
        public float dpx;
        public float dpy;
        public float dpz;
        public float drx;
        public float dry;
        public float drz;
        public float dsc;
        public float tpx;
        public float tpy;
        public float tpz;
        public float trx;
        public float try_;
        public float trz;
        public float tsc;
        public float cpx;
        public float cpy;
        public float cpz;
        public float crx;
        public float cry;
        public float crz;
        public float csc;
        /// <summary>
        /// iat is the base interval between new targets and ir the random spread around it; s is
        /// the weight of the previous value at each easing step.
        /// </summary>
        public float iat;
        public float ir;
        public float s;
        public float delay;

        public override void Update(double dt) {
            delay = (float) (delay - dt);
            if (delay <= 0) {
                // Targets are uniform in [-d/2, d/2): with dpx 2 and a draw of 0.75, tpx is 0.25 *
                // 2 = 0.5. Scale targets centre on 1 instead of 0.
                if (dpx != 0) tpx = (float)(Math.Random() - 0.5) * dpx;
                if (dpy != 0) tpy = (float)(Math.Random() - 0.5) * dpy;
                if (dpz != 0) tpz = (float)(Math.Random() - 0.5) * dpz;
                if (drx != 0) trx = (float)(Math.Random() - 0.5) * drx;
                if (dry != 0) try_ = (float)(Math.Random() - 0.5) * dry;
                if (drz != 0) trz = (float)(Math.Random() - 0.5) * drz;
                if (dsc != 0) tsc = (float)(1 + (Math.Random() - 0.5) * dsc);
                // If this delay comes out at or below zero, new targets are drawn again on the
                // next update.
                delay = (float)(iat + (Math.Random() - 0.5) * ir);
            }
            // Easing happens once per call and ignores dt: with s 0.9, cpx 0 and tpx 0.5, one
            // update gives 0.05. An s of 0 jumps straight to the target, and an s of 1 never
            // moves.
            var inv_s = 1 - s;

            if (dpx != 0) cpx = cpx * s + inv_s * tpx;
            if (dpy != 0) cpy = cpy * s + inv_s * tpy;
            if (dpz != 0) cpz = cpz * s + inv_s * tpz;

            if (drx != 0) crx = crx * s + inv_s * trx;
            if (dry != 0) cry = cry * s + inv_s * try_;
            if (drz != 0) crz = crz * s + inv_s * trz;

            if (dsc != 0) csc = csc * s + inv_s * tsc;
        }

        public override void Apply(SceneNode target) {
            target.pos.x += cpx;
            target.pos.y += cpy;
            target.pos.z += cpz;

            target.rot.x += crx;
            target.rot.y += cry;
            target.rot.z += crz;

            // If dsc is 0, csc is never updated, so its value, 0 unless assigned, multiplies the
            // scale on every Apply.
            target.scale *= csc;
        }
    }

    public class SpasselAnimatorC2 : SpasselAnimator {

        public float sc;
        public float ctpx;
        public float ctpy;
        public float ctpz;
        public float ctrx;
        public float ctry;
        public float ctrz;
        public float ctsc;
        
        public override void Update(double dt) {
            delay = (float) (delay - dt);
            if (delay <= 0) {
                if (dpx != 0) tpx = (float)(Math.Random() - 0.5) * dpx;
                if (dpy != 0) tpy = (float)(Math.Random() - 0.5) * dpy;
                if (dpz != 0) tpz = (float)(Math.Random() - 0.5) * dpz;
                if (drx != 0) trx = (float)(Math.Random() - 0.5) * drx;
                if (dry != 0) try_ = (float)(Math.Random() - 0.5) * dry;
                if (drz != 0) trz = (float)(Math.Random() - 0.5) * drz;
                if (dsc != 0) tsc = (float)(1 + (Math.Random() - 0.5) * dsc);
                delay = (float)(iat + (Math.Random() - 0.5) * ir);
            }
            // Two-stage easing: the ct values chase the targets with weight sc, and the current
            // values chase the ct values with weight s. With sc and s both 0.5 and tpx 1 from
            // zero, ctpx goes 0.5 then 0.75, while cpx goes 0.25 then 0.5.
            var sc1 = sc;
            var inv_sc1 = 1 - sc1;
            var s1 = s;
            var inv_s = 1 - s1;

            if (dpx != 0) {
                ctpx = ctpx * sc1 + inv_sc1 * tpx;
                cpx = cpx * s1 + inv_s * ctpx;
            }

            if (dpy != 0) {
                ctpy = ctpy * sc1 + inv_sc1 * tpy;
                cpy = cpy * s1 + inv_s * ctpy;
            }
            if (dpz != 0) {
                ctpz = ctpz * sc1 + inv_sc1 * tpz;
                cpz = cpz * s1 + inv_s * ctpz;
            }

            if (drx != 0) {
                ctrx = ctrx * sc1 + inv_sc1 * trx;
                crx = crx * s1 + inv_s * ctrx;
            }
            if (dry != 0) {
                ctry = ctry * sc1 + inv_sc1 * try_;
                cry = cry * s1 + inv_s * ctry;
            }
            if (drz != 0) {
                ctrz = ctrz * sc1 + inv_sc1 * trz;
                crz = crz * s1 + inv_s * ctrz;
            }
            if (dsc != 0) {
                ctsc = ctsc * sc1 + inv_sc1 * tsc;
                csc = csc * s1 + inv_s * ctsc;
            }
        }
    }
    
    public class SpasselAnimatorSmootherC2 : SpasselAnimatorC2 {

        /// <summary>
        /// Neither counts down delay nor picks targets, and eases every channel whatever its range,
        /// so the t values change only when set from outside.
        /// </summary>
        public override void Update(double dt) {
            var sc1 = sc;
            var inv_sc1 = 1 - sc1;
            
            ctpx = ctpx * sc1 + inv_sc1 * tpx;
            ctpy = ctpy * sc1 + inv_sc1 * tpy;
            ctpz = ctpz * sc1 + inv_sc1 * tpz;

            ctrx = ctrx * sc1 + inv_sc1 * trx;
            ctry = ctry * sc1 + inv_sc1 * try_;
            ctrz = ctrz * sc1 + inv_sc1 * trz;

            ctsc = ctsc * sc1 + inv_sc1 * tsc;

            var s1 = s;
            var inv_s = 1 - s1;

            cpx = cpx * s1 + inv_s * ctpx;
            cpy = cpy * s1 + inv_s * ctpy;
            cpz = cpz * s1 + inv_s * ctpz;

            crx = crx * s1 + inv_s * ctrx;
            cry = cry * s1 + inv_s * ctry;
            crz = crz * s1 + inv_s * ctrz;

            csc = csc * s1 + inv_s * ctsc;
        }
    }
    
}
