/*
 * Builds Farseer bodies through PhysicsSystem and wraps each in a PhysicsComponent. Every factory
 * method creates the body in the shared World, adds the component to the system's list, and stores
 * the component in each fixture's UserData. ContactList and the collision wrappers cast that
 * UserData back to find the other party. OECClass and OECEClass adapt the engine's collision
 * delegates to Farseer's event signatures and build a CollisionInfo for each call.
 * PhysicsSystem.Update steps the world at a fixed 1/60 s from accumulated frame time, and
 * DrawDebug renders Farseer's debug view, scaled from meters to pixels.
 */
using FarseerPhysics;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.DebugViews;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Factories;

namespace Engine
{

    /// <summary>
    /// Pairs a fixture attached by AddEdge with the component that owns its body.
    /// </summary>
    public class WrFixture
    {
        Fixture _fix;

        public PhysicsComponent Owner { get; private set; }
        public WrFixture(Fixture fix, PhysicsComponent phys)
        {
            _fix = fix;
            Owner = phys;
        }
    }
    
    public class PhysicsComponent
    {
        Entity _entity;
		protected Body _body;
		/// <summary>
		/// Copy of the category bits last set through Groups; the getter returns this copy without
		/// reading the body. It is int.MaxValue until Groups is set.
		/// </summary>
		int _categories;

		public Body Body
		{
			get { return _body; }
		}

        public Entity Entity
        {
            get { return _entity; }
            set { _entity = value; }
        }

        public PhysicsComponent(Body body)
        {
            _body = body;
            _categories = int.MaxValue;
        }

        public System.Collections.Generic.List<PhysicsComponent> ContactList
        {
            get
            {
                var contacts = new System.Collections.Generic.List<PhysicsComponent>();
                var contact = _body.ContactList;
                while (contact != null)
                {
                    // Only the first fixture of the other body is checked. This matches because
                    // every factory here tags all fixtures with the same component. Other bodies
                    // whose first fixture has null UserData are skipped.
                    var phys = (PhysicsComponent)contact.Other.FixtureList[0].UserData;
                    if (phys != null)
                        contacts.Add(phys);

                    contact = contact.Next;
                }

                return contacts;
            }
        }

		public Vector2 Position
		{
			get {  return _body.Position; }
			set { _body.Position = value; }
		}

		public Vector2 Velocity
		{
			get {  return _body.LinearVelocity; }
			set { _body.LinearVelocity = value; }
		}

        public void ApplyLinearVelocity(Vector2 vec) { ApplyLinearVelocity(vec, false); }
        public void ApplyLinearVelocity(Vector2 vec, bool ignore_mass)
        {
            // Scaling by mass turns vec into a velocity change, since impulse = mass × Δv.
            // Example: mass 2 with vec (0,-3) applies impulse (0,-6), changing velocity by (0,-3).
            if (ignore_mass)
                vec *= _body.Mass;

            _body.ApplyLinearImpulse(ref vec);
        }

        public void SetCollidesWith(int bits)
        {
            // The bits are cast straight to Farseer's Category flags, one bit per category.
            _body.CollidesWith = (Category)bits;
        }

        public int Groups
        {
            get { return _categories; }
            set
            {
                // Written to the body first, then mirrored in _categories for the getter.
                _body.CollisionCategories = (Category)value;
                _categories = value;
            }
        }

        public void AddCollisionHandler(OnEntityCollision handler)
        {
            // Each call adds another wrapper. Handlers accumulate, and this class offers no way to
            // remove them.
            _body.OnCollision += new OECClass(handler).OECWrapper;            
        }
        public void AddCollisionEndHandler(OnEntityCollisionEnd handler)
        {
            _body.OnSeparation += new OECEClass(handler).OECEWrapper;
        }

        public bool IsSensor
        {
            set { _body.IsSensor = value; }
        }

        public WrFixture AddEdge(Vector2 start, Vector2 end)
        {
            // The edge is in the body's local coordinates. Its fixture gets no UserData here, so
            // ContactList and the wrappers see null for it.
            return new WrFixture(FixtureFactory.AttachEdge(start, end, _body), this);
        }   
    }

    public class CollisionInfo
    {
        public Vector2 Normal { get; private set; }
        public PhysicsComponent Collider { get; set; }
        public Vector2 Position { get; set; }

        public CollisionInfo()
        {
            Normal = Vector2.Zero;
            Position = Vector2.Zero;
        }

        public CollisionInfo(Contact contact)
        {
            FarseerPhysics.Collision.Manifold man;
            contact.GetManifold(out man);

            // The manifold's local normal and point, not world-space values.
            Normal = man.LocalNormal;
            Position = man.LocalPoint;
        }
    }

    public class OECClass
    {
        OnEntityCollision _handler;

        public OECClass(OnEntityCollision handler)
        {
            _handler = handler;
        }

        public bool OECWrapper(Fixture fixtureA, Fixture fixtureB, Contact contact)
        {
            CollisionInfo info = new CollisionInfo(contact);
            // The other party is taken from fixtureB's UserData. The handler's bool goes back to
            // Farseer, where false cancels the contact.
            info.Collider = (PhysicsComponent)fixtureB.UserData;
            
            return _handler(info);
        }
    }

    public class OECEClass
    {
        OnEntityCollisionEnd _handler;

        public OECEClass(OnEntityCollisionEnd handler)
        {
            _handler = handler;
        }

        public void OECEWrapper(Fixture fixtureA, Fixture fixtureB)
        {
            // Separation has no contact, so Normal and Position stay zero and only Collider is
            // filled.
            CollisionInfo info = new CollisionInfo();
            info.Collider = (PhysicsComponent)fixtureB.UserData;

            _handler(info);
        }
    }    

    public class PlayerPhysicsComponent: PhysicsComponent
    {
        public PlayerPhysicsComponent(Body body) : base(body) { }

        public void AddGroundHandler(OnEntityCollision handler)
        {
            // Only the body's most recently attached fixture gets the handler, not the whole body;
            // fixtures attached after this call are not covered.
            var last = System.Linq.Enumerable.Last(_body.FixtureList);
            last.OnCollision += new OECClass(handler).OECWrapper;
        }        
    }

    public class PhysicsSystem
    {        
        const float PHYSICS_STEP = 1 / 60.0f;
        World _world;
        System.Collections.Generic.List<PhysicsComponent> _components;
        float _timeSinceLastUpdate = 0.0f;

        DebugViewXNA _debugDraw;
        bool _debugDrawInitialized;
        public PhysicsSystem(float gravity)
        {
            _world = new World(Vector2.UnitY * gravity);            
            _debugDraw = new DebugViewXNA(_world);
            _debugDraw.AppendFlags(DebugViewFlags.DebugPanel);

            _components = new System.Collections.Generic.List<PhysicsComponent>();

            _debugDrawInitialized = false;
        }

        public void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Time is accumulated in milliseconds and compared in seconds below.
            _timeSinceLastUpdate += gameTime.ElapsedGameTime.Milliseconds;

            // Fixed-step loop. Example: 40 ms accumulated steps once (leaving 23.33), steps again
            // (leaving 6.67), then stops and carries 6.67 ms into the next frame.
            while (_timeSinceLastUpdate / 1000.0f >= PHYSICS_STEP)
            {
                _world.Step(PHYSICS_STEP);
                // 16.666666 ms is PHYSICS_STEP expressed in milliseconds.
                _timeSinceLastUpdate -= 16.666666f;
            }
        }

        public void Reset()
        {
            // The world's bodies and the component list are cleared together, so GetComponent
            // can't return a component whose body is gone.
            _world.Clear();
            _components.Clear();

            _timeSinceLastUpdate = 0.0f;
        }

        public PhysicsComponent GetComponent(Entity entity)
        {
            // Linear search by entity reference; returns null when no component was registered for
            // that entity.
            var comp_index = _components.FindIndex(e => e.Entity == entity);

            if (comp_index != -1)
                return _components[comp_index];
            
            return null;
        }

        public void RemoveComponent(PhysicsComponent remove_comp)
        {
            // The body leaves the world and the component leaves the list, so later GetComponent
            // calls won't find it.
            _world.RemoveBody(remove_comp.Body);
            _components.Remove(remove_comp);
        }

        public void DrawDebug()
        {
            // Debug content is loaded on the first call, so Globals.Graphics and Globals.Content
            // must be ready by then.
            if (!_debugDrawInitialized)
            {
                _debugDraw.LoadContent(Engine.Globals.Graphics.GraphicsDevice, Engine.Globals.Content);
                _debugDrawInitialized = true;
            }
			const float unitsToPixels = Constants.PixelsPerMeter;
                        				
            Viewport view = Globals.Graphics.GraphicsDevice.Viewport;            
				
            Vector2 p = new Vector2(0, -720);
            Vector2 wc = new Vector2(view.Width / 2, view.Height / 2);

            //Draws the world scaled by unitsToPixels, and inversed so that up is positive y.
            Matrix world_space = Matrix.CreateTranslation(new Vector3((p / unitsToPixels) - (wc / unitsToPixels), 0)) * 
                        Matrix.CreateTranslation(new Vector3(wc / unitsToPixels, 0));

            // Maps x from 0 to the view width and y from minus the view height to 0, both in
            // meters.
            Matrix proj = Matrix.CreateOrthographicOffCenter(0f, (float)view.Width / unitsToPixels, 
                                                                 (float)-view.Height / unitsToPixels, 0f, 0f, 1f);

            _debugDraw.RenderDebugData(ref proj, ref world_space);
        }

        public void registerComponent(Entity entity, PhysicsComponent comp)
        {
            // This only sets Entity; the factory methods already added the component to the list.
            // GetComponent depends on this link.
            comp.Entity = entity;            
        }

        public PhysicsComponent createRectangleComponent(float width, float height, Vector2 pos, float friction, bool dynamic = false)
        {            
            // Density 5; the body type is set after creation from the dynamic flag.
            var body = BodyFactory.CreateRectangle(_world, width, height, 5f, pos);
            body.BodyType = dynamic ? BodyType.Dynamic : BodyType.Static;
            body.FixedRotation = true;
            body.Friction = friction;
            body.Restitution = 0f;                      

            var comp = new PhysicsComponent(body);
            _components.Add(comp);

            // Tags every fixture so contacts and collision wrappers can map back to this
            // component.
            foreach (var fixture in body.FixtureList)
                fixture.UserData = comp;

            return comp;
        }

        public PhysicsComponent createCapsule(float height, float radius, Vector2 pos, bool dynamic)
        {            
            var body = BodyFactory.CreateCapsule(_world, height, radius, 5f);
            body.Position = pos;
            body.BodyType = dynamic ? BodyType.Dynamic : BodyType.Static;            
            body.FixedRotation = true;
            body.Friction = 0f;
            body.Restitution = 0f;

            // set feet to have more friction
            body.FixtureList[2].Friction = 1f;
            // Like the other factories, the component is listed and all fixtures are tagged,
            // including the higher-friction one.
            var comp = new PhysicsComponent(body);            
            _components.Add(comp);

            foreach (var fixture in body.FixtureList)
                fixture.UserData = comp;

            return comp;
        }

        public PlayerPhysicsComponent createPlayerCollision(float width, float height, Vector2 pos)
        {
            // Density 4, and unlike the other factories the body is always dynamic.
            var body = BodyFactory.CreateRectangle(_world, width, height, 4f);
            body.Position = pos;
            body.BodyType = BodyType.Dynamic;
            body.FixedRotation = true;
            body.Friction = 0f;
            body.Restitution = 0f;

            var comp = new PlayerPhysicsComponent(body);            
            _components.Add(comp);

            // Each fixture gets zero friction and is told to ignore every fixture of the same
            // body, itself included. Fixtures attached later are not covered.
            foreach (var fixture in body.FixtureList)
            {
                fixture.Friction = 0f;
                fixture.UserData = comp;
                foreach (var fix2 in body.FixtureList)
                {
                    fixture.IgnoreCollisionWith(fix2);
                }
            }

            return comp;
        }

        public PhysicsComponent createRoundedRectangleComponent(float width, float height, Vector2 pos, bool dynamic)
        {            
            // Corner radii 0.05 and 0.1, no segments, density 5, placed at pos.
            var body = BodyFactory.CreateRoundedRectangle(_world, width, height, 0.05f, 0.1f, 0, 5f, pos);
            body.BodyType = dynamic ? BodyType.Dynamic : BodyType.Static;
            body.FixedRotation = true;
            body.Friction = 1.2f;
            

            var comp = new PhysicsComponent(body);
            _components.Add(comp);

            foreach (var fixture in body.FixtureList)
                fixture.UserData = comp;

            return comp;
        }        
    }
}
