/*
 * Drives a Spine-animated unit that faces one of several directions. Direction and UnitState hold
 * the enums, plus helpers that turn a movement vector into a direction. CbUnit's Dir and State
 * setters only mark changes dirty, and RefreshAnimation, run from Update, applies them once. It
 * picks the front or back skeleton, flips it, and starts the looping animation named by
 * GetAnimationName. MoveSpeed scales animation playback relative to the first speed set.
 */
using UnityEngine;
using Spine.Unity;
using Spine;

namespace Mivorio
{
    public class Direction
    {
        public enum T
        {
            None = 0,

            Left,
            Up,
            Right,
            Down,

            LeftUp,
            LeftDown,
            RightUp,
            RightDown,
        }

        /// <summary>
        /// Picks the dominant axis; on a tie or a zero vector the vertical branch wins, so (3,3)
        /// gives Up and (0,0) gives Down.
        /// </summary>
        public static T CalcDirection(Vector3 current, Vector3 target)
        {
            Vector3 dir = target - current;
            if( Mathf.Abs(dir.x) > Mathf.Abs(dir.y) )
            {
                return dir.x > 0.0f ? T.Right : T.Left;
            }
            else
            {
                return dir.y > 0.0f ? T.Up : T.Down;
            }
        }

        /// <summary>
        /// Zero x counts as right and zero y as down, so (0,0) gives RightDown.
        /// </summary>
        public static T CalcDiagonalDirection(Vector3 current, Vector3 target)
        {
            Vector3 dir = target - current;
            if( dir.x < 0 )
            {
                return dir.y > 0.0f ? T.LeftUp : T.LeftDown;
            }
            else
            {
                return dir.y > 0.0f ? T.RightUp : T.RightDown;
            }
        }
    }

    public class UnitState
    {
        public enum T
        {
            None = 0,

            Idle,
            Move,
            Die,
        }
    }

    public class CbUnit : CbEntity
    {
        protected SkeletonAnimation skeletonAnimationFront;
        protected SkeletonAnimation skeletonAnimationBack;

        protected string _prefixAnimationName;
        protected string _customAnimationName;

        public CbUnit()
        {
        }

        public Direction.T Dir
        {
            get { return this._dir; }
            set
            {
                // Setting the same value does nothing, so the running animation is not restarted.
                if( this._dir == value )
                    return;
                this._dir = value;
                this._isDirDirty = true;
            }
        }
        bool _isDirDirty;
        Direction.T _dir;

        public UnitState.T State
        {
            get { return this._state; }
            set
            {
                if( this._state == value )
                    return;
                this._state = value;
                this._isStateDirty = true;
            }
        }
        bool _isStateDirty;
        UnitState.T _state;

        public int MoveSpeed
        {
            get { return this._moveSpeed; }
            set
            {
                // The first speed assigned becomes the default. Later values set the Spine
                // timeScale as a ratio of it: a default of 100 followed by 150 gives 1.5 times
                // playback speed.
                if( this._defaultSpeed == 0 )
                {
                    this._defaultSpeed = value;
                    this._moveSpeed = value;
                }

                var scale = (float)value / this._defaultSpeed;
                if( this.skeletonAnimationFront != null )
                {
                    this.skeletonAnimationFront.timeScale = scale;
                }
                if( this.skeletonAnimationBack != null )
                {
                    this.skeletonAnimationBack.timeScale = scale;
                }

                _moveSpeed = value;
            }
        }
        int _defaultSpeed;
        int _moveSpeed;

        protected override void Awake()
        {
            base.Awake();

            // The front and back skeletons are optional children. Setting Dir and State below
            // marks both dirty, so the first Update plays idle facing down.
            var lp0 = transform.Find("Spine/Front");
            if( lp0 != null )
            {
                this.skeletonAnimationFront = lp0.GetComponent<SkeletonAnimation>();
            }

            var lp1 = transform.Find("Spine/Back");
            if( lp1 != null )
            {
                this.skeletonAnimationBack = lp1.GetComponent<SkeletonAnimation>();
            }

            this.Dir = Direction.T.Down;
            this.State = UnitState.T.Idle;

            AdjustPivot();
        }

        public override void Initialize(PathFinder pathFinder, WayPoint wayPoint)
        {
            base.Initialize(pathFinder, wayPoint);

            // Resets the skeleton tint to white whenever the unit is initialized.
            if( skeletonAnimationFront != null )
            {
                skeletonAnimationFront.skeleton.SetColor(Color.white);
            }
            if( skeletonAnimationBack != null )
            {
                skeletonAnimationBack.skeleton.SetColor(Color.white);
            }
        }

        public void AdjustPivot()
        {
            // Requires a child named Canvas with a RectTransform; the pivot offset is a quarter of
            // its height, so 200 gives 50.
            var canvas = this.transform.Find("Canvas").GetComponent<Canvas>();
            var sizeDeltaY = canvas.GetComponent<RectTransform>().sizeDelta.y;

            this.PivotOffset = sizeDeltaY * 0.25f;
        }

        public void SetPositionOffsetX(float offset)
        {
            var lp0 = this.transform.Find("Spine");
            if( lp0 != null )
            {
                // Adds to the current position, so repeated calls accumulate.
                lp0.localPosition += new Vector3(offset, 0f, 0f);
            }
        }

        public void SetVisibleRenderObject(bool isVisible)
        {

            // Toggles every direct child, including the Spine and Canvas objects.
            foreach( Transform child in this.transform )
            {
                child.gameObject.SetActive(isVisible);
            }
        }

        protected override void Update() {
            base.Update();
             
            RefreshAnimation();
        }

        protected virtual string GetAnimationName()
        {
            string animationName = string.Empty;
            // A custom name overrides the state. Die and None have no built-in name, so without a
            // custom name they give an empty base. A prefix is joined with an underscore: prefix a
            // with Move gives a_move.
            if( !string.IsNullOrEmpty(this._customAnimationName) )
            {
                animationName = this._customAnimationName;
            }
            else
            {
                switch( this._state )
                {
                    case UnitState.T.Idle:
                        animationName = "idle";
                        break;
                    case UnitState.T.Move:
                        animationName = "move";
                        break;
                }
            }

            if( !string.IsNullOrEmpty(this._prefixAnimationName) )
            {
                animationName = string.Format("{0}_{1}", this._prefixAnimationName, animationName);
            }
            return animationName;
        }

        protected void RefreshAnimation()
        {
            if( !this._isDirDirty && !this._isStateDirty )
                return;
            
            // Dying always faces down; this goes through the setter, and both dirty flags are
            // cleared at the end anyway.
            if (this._state == UnitState.T.Die)            
                this.Dir = Direction.T.Down;

            SkeletonAnimation skeletonAnimation = null;
            // Up diagonals use the back skeleton, flipped for LeftUp; every other direction uses
            // the front one, flipped only for RightDown.
            if( this._dir == Direction.T.RightUp || this._dir == Direction.T.LeftUp )
            {
                skeletonAnimation = this.skeletonAnimationBack;
                skeletonAnimation.skeleton.FlipX = this._dir == Direction.T.LeftUp;
            }
            else
            {
                skeletonAnimation = this.skeletonAnimationFront;
                skeletonAnimation.skeleton.FlipX = this._dir == Direction.T.RightDown;
            }

            // Skeletons are switched only when the direction changed; a state change alone
            // restarts the animation on the current skeleton.
            if( this._isDirDirty )
            {
                skeletonAnimation.gameObject.SetActive(true);
                if( this.skeletonAnimationFront != skeletonAnimation && this.skeletonAnimationFront != null )
                {
                    this.skeletonAnimationFront.gameObject.SetActive(false);
                }
                if( this.skeletonAnimationBack != skeletonAnimation && this.skeletonAnimationBack != null )
                {
                    this.skeletonAnimationBack.gameObject.SetActive(false);
                }
            }
            skeletonAnimation.state.SetAnimation(0, this.GetAnimationName(), true);
            skeletonAnimation.skeleton.UpdateWorldTransform();
            this._isDirDirty = false;
            this._isStateDirty = false;
        }
    }
}
