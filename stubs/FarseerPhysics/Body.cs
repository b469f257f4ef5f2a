// Small replacement standing in for the Farseer Physics Engine (written from the callers in Engine/Physics.cs):
// bodies made of box fixtures, with collision filtering and the collision/separation events.
using System;
using System.Collections.Generic;
using System.Threading;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// Farseer's Category also defines Cat2 through Cat31; only None, Cat1 and All exist here.
    /// </summary>
    [Flags]
    public enum Category
    {
        None = 0,
        Cat1 = 1,
        All = int.MaxValue
    }

    public enum BodyType { Static, Kinematic, Dynamic }

    /// <summary>Called with the handler's own fixture first; returning false lets the pair pass this step.</summary>
    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);
    public delegate void OnSeparationEventHandler(Fixture fixtureA, Fixture fixtureB);

    public class Body
    {
        internal readonly World World;
        internal bool Removed;

        public Vector2 Position { get; set; }
        public Vector2 LinearVelocity { get; set; }
        public BodyType BodyType { get; set; }
        /// <summary>Stored only: nothing rotates here.</summary>
        public bool FixedRotation { get; set; }
        public List<Fixture> FixtureList { get; private set; }

        internal Body(World world)
        {
            World = world;
            FixtureList = new List<Fixture>();
            world.BodyList.Add(this);
        }

        /// <summary>Density times area, summed over the fixtures.</summary>
        public float Mass
        {
            // Unlike Farseer, which gives static and kinematic bodies zero mass and a dynamic body
            // without density a mass of 1, this stub returns the sum for any body type, and the
            // sum may be 0.
            get
            {
                float mass = 0f;
                foreach (var f in FixtureList)
                    mass += f.Density * f.Shape.Area;
                return mass;
            }
        }

        internal float InvMass
        {
            get
            {
                if (BodyType != BodyType.Dynamic)
                    return 0f;
                float mass = Mass;
                return mass > 0f ? 1f / mass : 1f;
            }
        }

        public void ApplyLinearImpulse(ref Vector2 impulse)
        {
            LinearVelocity += impulse * InvMass;
        }

        /// <summary>Bodies currently touching this one (one edge per other body), or null.</summary>
        public ContactEdge ContactList { get { return World.EdgesOf(this); } }

        // The setters below apply to every fixture; the getters read the first one.
        Fixture First { get { return FixtureList.Count > 0 ? FixtureList[0] : null; } }

        public float Friction
        {
            get { return First == null ? 0f : First.Friction; }
            set { foreach (var f in FixtureList) f.Friction = value; }
        }

        public float Restitution
        {
            get { return First == null ? 0f : First.Restitution; }
            set { foreach (var f in FixtureList) f.Restitution = value; }
        }

        public Category CollisionCategories
        {
            get { return First == null ? Category.Cat1 : First.CollisionCategories; }
            set { foreach (var f in FixtureList) f.CollisionCategories = value; }
        }

        public Category CollidesWith
        {
            get { return First == null ? Category.All : First.CollidesWith; }
            set { foreach (var f in FixtureList) f.CollidesWith = value; }
        }

        public bool IsSensor
        {
            get { return First != null && First.IsSensor; }
            set { foreach (var f in FixtureList) f.IsSensor = value; }
        }

        /// <summary>Subscribes the handler on every fixture the body has now.</summary>
        public event OnCollisionEventHandler OnCollision
        {
            add { foreach (var f in FixtureList) f.OnCollision += value; }
            remove { foreach (var f in FixtureList) f.OnCollision -= value; }
        }

        public event OnSeparationEventHandler OnSeparation
        {
            add { foreach (var f in FixtureList) f.OnSeparation += value; }
            remove { foreach (var f in FixtureList) f.OnSeparation -= value; }
        }
    }

    public class Fixture
    {
        static int _created;
        internal readonly int Id = Interlocked.Increment(ref _created);  // creation order
        internal readonly HashSet<Fixture> Ignored = new HashSet<Fixture>();

        public Body Body { get; private set; }
        public BoxShape Shape { get; private set; }
        public float Density { get; private set; }
        public object UserData { get; set; }
        public float Friction { get; set; }
        public float Restitution { get; set; }
        public Category CollisionCategories { get; set; }
        public Category CollidesWith { get; set; }
        public bool IsSensor { get; set; }

        public event OnCollisionEventHandler OnCollision;
        public event OnSeparationEventHandler OnSeparation;

        internal Fixture(Body body, BoxShape shape, float density)
        {
            Body = body;
            Shape = shape;
            Density = density;
            Friction = 0.2f;
            CollisionCategories = Category.Cat1;
            CollidesWith = Category.All;
            body.FixtureList.Add(this);
        }

        public void IgnoreCollisionWith(Fixture fixture)
        {
            if (fixture != null && fixture != this)
                Ignored.Add(fixture);
        }

        internal Vector2 WorldCenter { get { return Body.Position + Shape.Center; } }

        /// <summary>Calls every handler; false if any of them returned false.</summary>
        internal bool RaiseCollision(Fixture other, Contact contact)
        {
            bool result = true;
            if (OnCollision != null)
                foreach (OnCollisionEventHandler handler in OnCollision.GetInvocationList())
                    result &= handler(this, other, contact);
            return result;
        }

        internal void RaiseSeparation(Fixture other)
        {
            if (OnSeparation != null)
                OnSeparation(this, other);
        }
    }
}
