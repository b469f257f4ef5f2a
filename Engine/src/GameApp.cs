/*
 * Base for a game that keeps contexts by name and tracks one current context. Subclasses supply
 * Draw and Update. Switching calls LeaveContext on the old context before EnterContext on the new
 * one.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;

namespace Engine
{
    public abstract class GameApp
    {
        private Dictionary<string, AbstractContext> _contexts = new Dictionary<string, AbstractContext>();
        private AbstractContext _curContext;

        public abstract void Draw(GameTime gameTime);
        public abstract void Update(GameTime gameTime);

        public void SetContext(string name)
        {
            if (_curContext != null)
                _curContext.LeaveContext();
            
            // The name must have been added first; an unknown name throws here, after the old
            // context has already been left.
            _curContext = _contexts[name];
            _curContext.EnterContext();
        }

        public AbstractContext GetContext()
        {
            return _curContext;
        }

        public void AddContext(string name, AbstractContext context)
        {
            // Dictionary.Add throws on a name already in use.
            _contexts.Add(name, context);
        }
    }
}
