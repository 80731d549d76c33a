/*
 * Array-backed stack of non-null references. It doubles its array when full and halves it once
 * pops leave it mostly empty. Slot 0 of the array is the bottom, and Peek positions count down
 * from the top.
 */
using System;
using System.Diagnostics;

namespace PerfConsole.Shared
{
    public class SimpleStack<T> where T : class
    {
        const int INITIAL_SIZE = 8;
        const int GROWTH_FACTOR = 2;
        T[] stack = new T[INITIAL_SIZE];
        int currentCount = 0;
        int currentSize = INITIAL_SIZE;

        /// <summary>
        /// Compiled only into DEBUG builds; reports any null slot below the current count.
        /// </summary>
        [Conditional("DEBUG")]
        void ASSERT_STACK_VALIDITY()
        {
            for ( int i=0; i<currentCount; ++i)
            {
                if (stack[i] == null)
                {
                    ERROR.WRITE("position " + i + " in the stack is NULL");
                }
            }
        }

        public void Push( T item )
        {
            if (item == null)
            {
                throw new System.ArgumentException( "item cannot be null" );
            }
            

            if (currentCount == currentSize)
            {
                T[] newStack = new T[stack.Length*GROWTH_FACTOR];
                Array.Copy( stack, newStack, stack.Length );

                stack = newStack;
                currentSize = stack.Length;
            }
            stack[currentCount++] = item;
        }

        public T Pop()
        {
            T retVal = stack[--currentCount];

            // Uses integer arithmetic. At size 32 the limit is 3*(32/2/4)=12, so popping down to
            // 12 items shrinks the array to 16. At size 16 the limit is 6, below the required
            // count of more than 8, so once grown the array never drops under 16.
            if (currentCount > INITIAL_SIZE && currentCount <= 3 * (currentSize / GROWTH_FACTOR / 4))
            {
                /// halve stack size
                T[] newStack = new T[stack.Length / GROWTH_FACTOR];
                Array.Copy(stack, newStack, currentCount);
                stack = newStack;
                currentSize = stack.Length;
            }
            return retVal;
        }

        public T Peek()
        {
            return Peek( 0 );
        }

        /// <summary>
        /// Position 0 is the top; a position equal to or beyond Count throws.
        /// </summary>
        public T Peek( int pos )
        {
            if (currentCount - pos - 1 < 0)
            {
                throw new System.IndexOutOfRangeException( "there aren't that many elements on the stack" );
            }
            return stack[currentCount - pos - 1];
        }

        public int Count { get { return currentCount; } }
    }
}
