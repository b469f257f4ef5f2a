// Small replacement standing in for the Farseer Physics Engine (written from the callers in Engine/Physics.cs):
// a contact between two fixtures and the linked list of contacts a body exposes.
using FarseerPhysics.Collision;

namespace FarseerPhysics.Dynamics.Contacts
{
    public class Contact
    {
        /// <summary>The fixture created earlier.</summary>
        public Fixture FixtureA { get; private set; }
        public Fixture FixtureB { get; private set; }

        internal Manifold Manifold;
        internal bool Reported;  // OnCollision was called since the pair started touching
        internal bool Touching;  // accepted (solid or sensor): not reported again until it separates
        internal bool Checked;   // handlers already asked during the current step

        internal Contact(Fixture a, Fixture b)
        {
            FixtureA = a;
            FixtureB = b;
        }

        public void GetManifold(out Manifold manifold)
        {
            manifold = Manifold;
        }
    }

    public class ContactEdge
    {
        public Body Other { get; internal set; }
        public Contact Contact { get; internal set; }
        public ContactEdge Next { get; internal set; }
    }
}
