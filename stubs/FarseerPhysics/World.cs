// Small replacement standing in for the Farseer Physics Engine (written from the callers in Engine/Physics.cs):
// the world steps dynamic boxes under gravity in small sub-steps, reports contacts and pushes solid pairs apart.
using System;
using System.Collections.Generic;
using System.Linq;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    public class World
    {
        const float Skin = 0.01f;     // a pair this close still counts as touching
        const float MaxMove = 0.05f;  // largest move of any body in one sub-step
        const int MaxSubSteps = 40;

        internal readonly List<Body> BodyList = new List<Body>();
        readonly Dictionary<(Fixture, Fixture), Contact> _contacts = new Dictionary<(Fixture, Fixture), Contact>();
        readonly List<Body> _pendingRemoval = new List<Body>();
        bool _stepping;

        public Vector2 Gravity { get; set; }

        public World(Vector2 gravity)
        {
            Gravity = gravity;
        }

        /// <summary>During a step the body is skipped at once and leaves the world when the step ends.</summary>
        public void RemoveBody(Body body)
        {
            if (body == null || body.Removed || body.World != this)
                return;
            body.Removed = true;
            if (_stepping)
                _pendingRemoval.Add(body);
            else
                Detach(body);
        }

        public void Clear()
        {
            foreach (var body in BodyList)
                body.Removed = true;
            BodyList.Clear();
            _contacts.Clear();
            _pendingRemoval.Clear();
        }

        void Detach(Body body)
        {
            BodyList.Remove(body);
            foreach (var key in _contacts.Keys.Where(k => k.Item1.Body == body || k.Item2.Body == body).ToList())
                _contacts.Remove(key);
        }

        void FlushRemovals()
        {
            foreach (var body in _pendingRemoval.ToList())
                Detach(body);
            _pendingRemoval.Clear();
        }

        public void Step(float dt)
        {
            if (dt <= 0f)
                return;
            _stepping = true;
            foreach (var c in _contacts.Values)
                c.Checked = false;

            var bodies = BodyList.ToArray();
            var fixtures = bodies.SelectMany(b => b.FixtureList).ToArray();

            // Enough sub-steps that no body moves more than MaxMove in one, so nothing tunnels.
            float fastest = 0f;
            foreach (var b in bodies)
                if (b.BodyType != BodyType.Static)
                    fastest = Math.Max(fastest, (b.LinearVelocity + Gravity * dt).Length() * dt);
            int subSteps = Math.Clamp((int)Math.Ceiling(fastest / MaxMove), 1, MaxSubSteps);
            float h = dt / subSteps;

            for (int s = 0; s < subSteps; s++)
            {
                foreach (var b in bodies)
                {
                    if (b.Removed || b.BodyType == BodyType.Static)
                        continue;
                    if (b.BodyType == BodyType.Dynamic)
                        b.LinearVelocity += Gravity * h;
                    b.Position += b.LinearVelocity * h;
                }
                for (int pass = 0; pass < 2; pass++)  // a second pass settles stacked bodies
                    for (int i = 0; i < fixtures.Length; i++)
                        for (int j = i + 1; j < fixtures.Length; j++)
                            Collide(fixtures[i], fixtures[j]);
            }

            // Removed bodies leave without further calls; pairs no longer touching end with OnSeparation.
            FlushRemovals();
            foreach (var pair in _contacts.ToList())
            {
                var c = pair.Value;
                if (CanCollide(c.FixtureA, c.FixtureB) && IsTouching(Overlap(c.FixtureA, c.FixtureB)))
                    continue;
                _contacts.Remove(pair.Key);
                if (c.Reported)
                {
                    c.FixtureA.RaiseSeparation(c.FixtureB);
                    c.FixtureB.RaiseSeparation(c.FixtureA);
                }
            }
            _stepping = false;
            FlushRemovals();
        }

        static bool CanCollide(Fixture a, Fixture b)
        {
            Body ba = a.Body, bb = b.Body;
            return ba != bb && !ba.Removed && !bb.Removed
                && (ba.BodyType == BodyType.Dynamic || bb.BodyType == BodyType.Dynamic)
                && (a.CollidesWith & b.CollisionCategories) != 0
                && (b.CollidesWith & a.CollisionCategories) != 0
                && !a.Ignored.Contains(b) && !b.Ignored.Contains(a);
        }

        /// <summary>Overlap depth on each axis (negative: the gap).</summary>
        static Vector2 Overlap(Fixture a, Fixture b)
        {
            Vector2 d = b.WorldCenter - a.WorldCenter;
            Vector2 sum = a.Shape.HalfSize + b.Shape.HalfSize;
            return new Vector2(sum.X - Math.Abs(d.X), sum.Y - Math.Abs(d.Y));
        }

        static bool IsTouching(Vector2 o)
        {
            return o.X > -Skin && o.Y > -Skin;
        }

        void Collide(Fixture a, Fixture b)
        {
            if (a.Id > b.Id)
            {
                var t = a; a = b; b = t;
            }
            if (!CanCollide(a, b))
                return;
            Vector2 o = Overlap(a, b);
            if (!IsTouching(o))
                return;

            Contact c;
            if (!_contacts.TryGetValue((a, b), out c))
                _contacts[(a, b)] = c = new Contact(a, b);

            // The contact axis is the one with the smaller overlap; the normal points from a to b.
            Vector2 d = b.WorldCenter - a.WorldCenter;
            bool alongX = o.X < o.Y;
            Vector2 n = alongX ? new Vector2(d.X < 0 ? -1f : 1f, 0f) : new Vector2(0f, d.Y < 0 ? -1f : 1f);
            c.Manifold.LocalNormal = n;
            c.Manifold.LocalPoint = a.Shape.Center + n * a.Shape.HalfSize;

            bool sensor = a.IsSensor || b.IsSensor;
            if (!c.Touching && !c.Checked)
            {
                c.Checked = true;
                c.Reported = true;
                bool accept = a.RaiseCollision(b, c);
                accept &= b.RaiseCollision(a, c);
                c.Touching = accept || sensor;
            }
            if (!c.Touching || sensor || o.X <= 0f || o.Y <= 0f || !CanCollide(a, b))
                return;

            float mu = (float)Math.Sqrt(Math.Max(0f, a.Friction * b.Friction));
            float e = Math.Max(a.Restitution, b.Restitution);
            Resolve(a.Body, b.Body, n, alongX ? o.X : o.Y, mu, e);
        }

        void Resolve(Body ba, Body bb, Vector2 n, float depth, float mu, float e)
        {
            float ia = ba.InvMass, ib = bb.InvMass, sum = ia + ib;
            if (sum <= 0f)
                return;
            ba.Position -= n * (depth * ia / sum);
            bb.Position += n * (depth * ib / sum);

            // Remove the approaching speed (split by mass), then Coulomb friction along the face.
            float vn = Vector2.Dot(bb.LinearVelocity - ba.LinearVelocity, n);
            float dvn = vn < 0f ? -(1f + e) * vn : 0f;
            ba.LinearVelocity -= n * (dvn * ia / sum);
            bb.LinearVelocity += n * (dvn * ib / sum);

            Vector2 t = new Vector2(-n.Y, n.X);
            float vt = Vector2.Dot(bb.LinearVelocity - ba.LinearVelocity, t);
            float limit = mu * dvn;  // resting: dvn is the gravity gained this sub-step
            float dvt = MathHelper.Clamp(-vt, -limit, limit);
            ba.LinearVelocity -= t * (dvt * ia / sum);
            bb.LinearVelocity += t * (dvt * ib / sum);
        }

        /// <summary>One edge per other body that currently touches or overlaps the body and passes the filters.</summary>
        internal ContactEdge EdgesOf(Body body)
        {
            ContactEdge head = null;
            var seen = new HashSet<Body>();
            foreach (var c in _contacts.Values)
            {
                Body other = c.FixtureA.Body == body ? c.FixtureB.Body : c.FixtureB.Body == body ? c.FixtureA.Body : null;
                if (other == null || !CanCollide(c.FixtureA, c.FixtureB) || !seen.Add(other))
                    continue;
                head = new ContactEdge { Other = other, Contact = c, Next = head };
            }
            return head;
        }
    }
}
