/*
 * Base scene node. Position, rotation, scale, their relative counterparts, visibility and subclass
 * data all live in one float array indexed by ObjectParameters, so CopyParametersTo can pack a
 * node into a flat buffer keyed by Id. Each SetParameter call marks the local matrix stale, and
 * LocalMatrix rebuilds it on the next read. Children are kept in an ordered list that can be
 * searched by name, either one level deep or recursively. GlobalMatrix and GlobalVisible are
 * stored here but not computed.
 */
using System;
using System.Collections.Generic;

using Syvidor.Demo.HoboLib.Math;

namespace Syvidor.Demo.HoboLib.Objects
{
    public class NullObject : BaseDisposable
    {
        /// <summary>
        /// Starts true so that the first LocalMatrix read builds the matrix from the parameters.
        /// </summary>
        private bool _parameterchanged = true;
        private Mat4 _localMatrix;
        /// <summary>
        /// Holds one slot per ObjectParameters value. Subclasses share it and read and write it by
        /// the same indices.
        /// </summary>
        protected float[] _parameters;

        private List<NullObject> _childObjects = new List<NullObject>();

        public int Id { get; set; }
        public int ParentId { get; set; }
        /// <summary>
        /// Stored inverted: a slot value of 0 means visible and 1 means hidden, and any value other
        /// than exactly 1 reads as visible.
        /// </summary>
        public bool Visible { get { return GetParameter(ObjectParameters.Visibility) != 1.0f; } set { SetParameter(ObjectParameters.Visibility, value ? 0f : 1.0f); } }
        public Vec3 Scale { get { return new Vec3(GetParameter(ObjectParameters.ScaleX), GetParameter(ObjectParameters.ScaleY), GetParameter(ObjectParameters.ScaleZ)); } set { SetParameter(ObjectParameters.ScaleX, value.X); SetParameter(ObjectParameters.ScaleY, value.Y); SetParameter(ObjectParameters.ScaleZ, value.Z); } }
        public Vec3 Rotation { get { return new Vec3(GetParameter(ObjectParameters.RotationX), GetParameter(ObjectParameters.RotationY), GetParameter(ObjectParameters.RotationZ)); } set { SetParameter(ObjectParameters.RotationX, value.X); SetParameter(ObjectParameters.RotationY, value.Y); SetParameter(ObjectParameters.RotationZ, value.Z); } }
        public Vec3 Position { get { return new Vec3(GetParameter(ObjectParameters.PositionX), GetParameter(ObjectParameters.PositionY), GetParameter(ObjectParameters.PositionZ)); } set { SetParameter(ObjectParameters.PositionX, value.X); SetParameter(ObjectParameters.PositionY, value.Y); SetParameter(ObjectParameters.PositionZ, value.Z); } }
        public Vec3 RelativeScale { get { return new Vec3(GetParameter(ObjectParameters.RelativeScaleX), GetParameter(ObjectParameters.RelativeScaleY), GetParameter(ObjectParameters.RelativeScaleZ)); } set { SetParameter(ObjectParameters.RelativeScaleX, value.X); SetParameter(ObjectParameters.RelativeScaleY, value.Y); SetParameter(ObjectParameters.RelativeScaleZ, value.Z); } }
        public Vec3 RelativeRotation { get { return new Vec3(GetParameter(ObjectParameters.RelativeRotationX), GetParameter(ObjectParameters.RelativeRotationY), GetParameter(ObjectParameters.RelativeRotationZ)); } set { SetParameter(ObjectParameters.RelativeRotationX, value.X); SetParameter(ObjectParameters.RelativeRotationY, value.Y); SetParameter(ObjectParameters.RelativeRotationZ, value.Z); } }
        public Vec3 RelativePosition { get { return new Vec3(GetParameter(ObjectParameters.RelativePositionX), GetParameter(ObjectParameters.RelativePositionY), GetParameter(ObjectParameters.RelativePositionZ)); } set { SetParameter(ObjectParameters.RelativePositionX, value.X); SetParameter(ObjectParameters.RelativePositionY, value.Y); SetParameter(ObjectParameters.RelativePositionZ, value.Z); } }
        public Mat4 LocalMatrix { get { UpdateLocalMatrix(); return _localMatrix; } }
        public Mat4 GlobalMatrix { get; set; }
        public bool GlobalVisible { get; set; }

        public NullObject(string name) : base(name)
        {
            // Id and ParentId start at -1. Scale is left at 0 while RelativeScale becomes 1, so
            // the matrix's per-axis scale (Scale times RelativeScale) stays 0 until Scale is set.
            _parameters = new float[(int)ObjectParameters.Count];
            Id = -1;
            ParentId = -1;
            _localMatrix = Mat4.Identity();
            GlobalMatrix = Mat4.Identity();
            Visible = true;
            GlobalVisible = true;
            RelativeScale = new Vec3(1f);
        }
        public void SetParameter(ObjectParameters param, float value)
        {
            _parameters[(int)param] = value;
            _parameterchanged = true;
        }
        public float GetParameter(ObjectParameters param)
        {
            return _parameters[(int)param];
        }
        /// <summary>
        /// The target is a flat array holding Count floats per node, starting at offset Id·Count;
        /// Id 3, for example, fills indices 3·Count through 4·Count−1. ParentId is written into its
        /// slot first so that the copy carries it. Array.CopyTo throws if the offset is negative,
        /// as it is with the default Id of -1, or if the target is too short.
        /// </summary>
        public void CopyParametersTo(float[] target)
        {
            _parameters[(int)ObjectParameters.ParentID] = ParentId;
            _parameters.CopyTo(target, Id * (int)ObjectParameters.Count);
        }
        /// <summary>
        /// The product order is: position with Z negated; rotation with X applied about the Y axis
        /// and Y negated about the X axis; the relative position and rotation handled the same way;
        /// and finally one scale that multiplies Scale and RelativeScale per axis. For example,
        /// Scale (2,2,2) and RelativeScale (0.5,1,1) give a scale of (1,2,2).
        /// </summary>
        private void UpdateLocalMatrix()
        {
            if (_parameterchanged)
            {
                _localMatrix = Mat4.Translate(Position.X, Position.Y, -Position.Z) *
                    Mat4.RotateY(Rotation.X) * Mat4.RotateX(-Rotation.Y) * Mat4.RotateZ(Rotation.Z) *

                    Mat4.Translate(RelativePosition.X, RelativePosition.Y, -RelativePosition.Z) *
                    Mat4.RotateY(RelativeRotation.X) * Mat4.RotateX(-RelativeRotation.Y) * Mat4.RotateZ(RelativeRotation.Z) *

                    Mat4.Scale(Scale.X * RelativeScale.X, Scale.Y * RelativeScale.Y, Scale.Z * RelativeScale.Z);
                _parameterchanged = false;
            }
        }
        /// <summary>
        /// A bare node holds no resources; PolygonObject overrides these methods and calls them
        /// first.
        /// </summary>
        protected override void AcquireResources() { }

        protected override void DisposeResources() { }

        /// <summary>
        /// Duplicates are not checked, and the child's ParentId is left unchanged.
        /// </summary>
        public void AddChild(NullObject child)
        {
            _childObjects.Add(child);
        }
        /// <summary>
        /// Searches only direct children and returns the first one with a matching Name, in
        /// insertion order.
        /// </summary>
        public bool TryGetChild(string name, out NullObject res)
        {
            foreach (NullObject child in _childObjects)
            {
                if (child.Name == name)
                {
                    res = child;
                    return true;
                }
            }
            res = null;
            return false;
        }
        /// <summary>
        /// Checks all direct children before recursing depth-first into each child in order, so a
        /// direct child wins over any deeper node with the same name. The child graph must be free
        /// of cycles for the search to end.
        /// </summary>
        public bool TryFindChild(string name, out NullObject res)
        {
            foreach (NullObject child in _childObjects)
            {
                if (child.Name == name)
                {
                    res = child;
                    return true;
                }
            }
            foreach (NullObject child in _childObjects)
            {
                if (child.TryFindChild(name, out NullObject result))
                {
                    res = result;
                    return true;
                }
            }
            res = null;
            return false;
        }
        /// <summary>
        /// Returns the live list, so adding to or removing from it changes this node's children.
        /// </summary>
        public List<NullObject> GetChildren()
        {
            return _childObjects;
        }
    }
}
