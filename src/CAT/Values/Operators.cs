/*
 * Float and integer operations each combine an input with a modifier value that is read from the
 * context on every call. Apply runs the operator forward and Remove runs a matching inverse, which
 * lets value components store a raw value and expose an operated one. ApplyMultiple folds a list
 * front to back, and RemoveMultiple walks it back to front so the last operation applied is the
 * first one undone. Subscribe passes through to the modifier, so a listener hears when the operand
 * changes.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace EldeVia.CAT.Values
{
    /**
    * An operation that can be applied to a float value.
    **/
    [System.Serializable]
    public class FloatOperation
    {
        /** the operator to use for this operation **/
        public Operator op;

        /** the value used to modify with this operation **/
        public FloatValue modifier;

        /// <summary>
        /// Unrecognised operators return the input unchanged. Floordiv floors the quotient, so 7
        /// with mod 2 gives 3.
        /// </summary>
        public float Apply(CATContext context, float input)
        {
            float mod = modifier.GetValue(context);
            switch (op)
            {
                case Operator.Add: return input + mod;
                case Operator.Divide: return input / mod;
                case Operator.Divmod: return input % mod;
                case Operator.Exponent: return (float)System.Math.Pow(input, mod);
                case Operator.Floordiv: return (float)System.Math.Floor(input / mod);
                case Operator.Multiply: return input * mod;
                case Operator.Subtract: return input - mod;
                default: return input;
            }
        }

        /// <summary>
        /// Reverses Apply for the same modifier: Add 5 turns 8 back into 3, and Exponent takes the
        /// mod-th root, so 8 with mod 3 gives 2. Divide, Divmod and Floordiv are all reversed by
        /// multiplying.
        /// </summary>
        public float Remove(CATContext context, float input)
        {
            float mod = modifier.GetValue(context);
            switch (op)
            {
                case Operator.Add: return input - mod;
                case Operator.Divide: return input * mod;
                case Operator.Divmod: return input * mod;
                case Operator.Exponent: return (float)Math.Pow(input, 1f / mod);
                case Operator.Floordiv: return input * mod;
                case Operator.Multiply: return input / mod;
                case Operator.Subtract: return input + mod;
                default: return input;
            }
        }

         public EventSubscription Subscribe(CATContext context, Action<CATEvent> callback, bool once = false)
        {
            return modifier.Subscribe(context, callback, once);
        }

        /** Apply the FloatOperation on a list of operations. **/
        public static float ApplyMultiple(CATContext context, float val, List<FloatOperation> operations)
        {
            for (int i = 0; i < operations.Count; i++)
            {
                val = operations[i].Apply(context, val);
            }
            return val;
        }

        /** Remove the FloatOperation from a list of operations. **/
        public static float RemoveMultiple(CATContext context, float val, List<FloatOperation> operations)
        {
            if (operations.Count > 0)
            {
                // Walking backwards reverses the order of Apply: with [Add 5, Multiply 2], 3
                // applies to 16, and removing divides to 8 then subtracts to 3.
                for (int i = operations.Count - 1; i >= 0; i--)
                {
                    val = operations[i].Remove(context, val);
                }
            }
            return val;
        }
    }

    /**
    * An operation that can be applied to an integer value.
    **/
    [System.Serializable]
    public class IntegerOperation
    {
        /** the operator to use for this operation **/
        public Operator op;

        /** the value used to modify with this operation **/
        public IntegerValue modifier;

        public int Apply(CATContext context, int input)
        {
            int mod = modifier.GetValue(context);
            switch (op)
            {
                case Operator.Add: return input + mod;
                // Integer division truncates toward zero and throws DivideByZeroException when mod
                // is 0; the Divmod remainder takes the sign of the input, so -7 with mod 3 is -1.
                case Operator.Divide: return input / mod;
                case Operator.Divmod: return input % mod;
                // Math.Pow works in double and the cast truncates the result toward zero.
                case Operator.Exponent: return (int)System.Math.Pow(input, mod);
                // Casting to double before flooring rounds toward negative infinity, so -7 with
                // mod 2 gives -4, while Divide gives -3.
                case Operator.Floordiv: return (int)System.Math.Floor((double)input / (double)mod);
                case Operator.Multiply: return input * mod;
                case Operator.Subtract: return input - mod;
                default: return input;
            }
        }

        public int Remove(CATContext context, int input)
        {
            int mod = modifier.GetValue(context);
            switch (op)
            {
                case Operator.Add: return input - mod;
                case Operator.Divide: return input * mod;
                case Operator.Divmod: return input * mod;
                // 1f / mod is a float division, so the root is taken in floating point before the
                // result is truncated back to int.
                case Operator.Exponent: return (int)System.Math.Pow(input, 1f / mod);
                case Operator.Floordiv: return input * mod;
                case Operator.Multiply: return input / mod;
                case Operator.Subtract: return input + mod;
                default: return input;
            }
        }

         public EventSubscription Subscribe(CATContext context, Action<CATEvent> callback, bool once = false)
        {
            // The subscription follows the modifier only; the operator itself raises no events.
            return modifier.Subscribe(context, callback, once);
        }

        /** Apply the IntegerOperation on a list of operations. **/
        public static int ApplyMultiple(CATContext context, int val, List<IntegerOperation> operations)
        {
            for (int i = 0; i < operations.Count; i++)
            {
                val = operations[i].Apply(context, val);
            }
            return val;
        }

        /** Remove the IntegerOperation from a list of operations. **/
        public static int RemoveMultiple(CATContext context, int val, List<IntegerOperation> operations)
        {
            if (operations.Count > 0)
            {
                for (int i = operations.Count - 1; i >= 0; i--)
                {
                    val = operations[i].Remove(context, val);
                }
            }
            return val;
        }
    }
}
