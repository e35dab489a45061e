/*
 * Checks a Mono.Cecil method body against structural rules for exception-handling regions and
 * control-transfer instructions in IL, and collects readable error strings instead of throwing.
 * VerifyMethod, the only public method, runs ten independent checks over the same body and
 * concatenates their messages into a VerifyResult. That result is valid only when no check
 * produced a message. The checks take instruction ranges from the body's ExceptionHandlers, each
 * with an inclusive start and an exclusive end, and test membership with IsInstructionBetween,
 * which walks the Next/Previous chain. The offset-based helpers AreDisjoint, IsNestedWithin and
 * AreRegionsPairwiseDisjoint compare numbers instead, and callers pass them either raw end offsets
 * or, through PreviousInstr, the last instruction inside a range.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using Mono.Cecil;
using Mono.Cecil.Cil;
using NetPerf.Common;

namespace NetPerf
{
    /// <summary>
    /// Holds only static checks with no mutable state; every input arrives through the MethodBody
    /// argument, and the two opcode tables at the bottom are the only static data.
    /// </summary>
    internal static class ILValidator
    {
        /// <summary>
        /// Validation result for a verifier: Whether or not it succeeded and error message strings if it didn't.
        /// </summary>
        public struct VerifyResult
        {
            /// <summary>
            /// Set once in the constructor from the message count, so it can never disagree with
            /// ErrorMessages.
            /// </summary>
            public readonly bool IsValid;
            public readonly ReadOnlyCollection<string> ErrorMessages;
            /// <summary>
            /// A null list becomes an empty read-only list, so new VerifyResult(null) means
            /// success. A non-null list is wrapped by AsReadOnly rather than copied, and IsValid is
            /// fixed at construction, so the caller should not add to that list afterwards.
            /// </summary>
            public VerifyResult(List<string> errors = null)
            {
                ErrorMessages = errors == null ? new List<string>().AsReadOnly() : errors.AsReadOnly();
                IsValid = ErrorMessages.Count == 0;
            }
        }


        public static VerifyResult VerifyMethod(MethodDefinition methodDef)
        {
            // Each check scans the whole body on its own, so one malformed construct can be
            // reported by several checks. Messages come out grouped in this call order, with
            // fall-through results before branch results. VerifyThrow contributes nothing but
            // keeps one slot per rule.
            var errorMessages =
                new List<string>().Concat(VerifyThrow(methodDef.Body).ErrorMessages).Concat
                    (VerifyRethrow(methodDef.Body).ErrorMessages).Concat
                    (VerifyRet(methodDef.Body).ErrorMessages).Concat
                    (VerifyJmp(methodDef.Body).ErrorMessages).Concat
                    (VerifyEndFilter(methodDef.Body).ErrorMessages).Concat
                    (VerifyEndFinally(methodDef.Body).ErrorMessages).Concat
                    (VerifyLeave(methodDef.Body).ErrorMessages).Concat
                    (VerifyProtectedBlocks(methodDef.Body).ErrorMessages).Concat
                    (VerifyFallThrough(methodDef.Body).ErrorMessages).Concat
                    (VerifyBranches(methodDef.Body).ErrorMessages);
            return new VerifyResult(errorMessages.ToList());
        }


        /// <summary>
        /// Tests whether instr lies in the range [inclusiveStart, exclusiveEnd) by walking the
        /// instruction chain, so each call costs time linear in the distance walked. The checks
        /// below call it inside nested loops over instructions and handlers, so large bodies with
        /// many handlers are slow to verify.
        /// </summary>
        private static bool IsInstructionBetween(Instruction instr, Instruction inclusiveStart, Instruction exclusiveEnd)
        {
            Contract.Requires(instr != null);
            // Both bounds null means the whole method, so every instruction counts as inside.
            if (inclusiveStart == null && exclusiveEnd == null)
            {
                return true;
            }
            // Equal bounds are treated as a range holding just that one instruction, which answers
            // without walking.
            if (inclusiveStart == exclusiveEnd)
            {
                return inclusiveStart == instr;
            }

            // With a start, the walk goes forward through Next; with only an end, it begins at
            // that end and follows Previous.
            Func<Instruction, Instruction> iter = (inclusiveStart != null) ? (Func<Instruction, Instruction>) (i => i.Next) : (i => i.Previous);
            var cur = (inclusiveStart != null) ? inclusiveStart : exclusiveEnd;
            // The walk stops on the last instruction inside the range, one before the exclusive
            // end, and a null end lets it run to the end of the chain. Example: for A, B, C, D
            // with start B and end D, the stop is C, so C is inside while D and A are not.
            var reallyExclusiveEnd = (exclusiveEnd == null) ? null : exclusiveEnd.Previous;
            // Stopping on null also ends the walk when the stop instruction is never met, for
            // example when the end lies before the start.
            while (cur != instr && cur != reallyExclusiveEnd && cur != null)
            {
                cur = iter(cur);
            }

            // Reaching the stop or null without meeting instr leaves cur different from instr and
            // gives false; the stop instruction itself still counts when it is instr.
            return instr == cur;
        }

        /// <summary>
        /// The `throw` instr is always valid.
        /// </summary>
        private static VerifyResult VerifyThrow(MethodBody body)
        {
            return new VerifyResult(null);
        }
        
        /// <summary>
        /// A rethrow instruction is only valid within a catch handler, typed or filtered.
        /// </summary>
        private static VerifyResult VerifyRethrow(MethodBody body)
        {
            var errorMessages = new List<string>();
            // Each rethrow is checked on its own, so a method with several misplaced rethrows gets
            // one message per instruction.
            var rethrowInstructions = from i in body.Instructions
                where i.OpCode == OpCodes.Rethrow
                select i;
            foreach (var instr in rethrowInstructions)
            {
                // Only the bodies of catch and filtered handlers count. A filter block lies
                // outside HandlerStart..HandlerEnd, so a rethrow there is reported, as is one in a
                // try block, finally or fault handler.
                IEnumerable<ExceptionHandler> encl = from handler in body.ExceptionHandlers
                    where (handler.HandlerType == ExceptionHandlerType.Catch || handler.HandlerType == ExceptionHandlerType.Filter) && IsInstructionBetween(instr, handler.HandlerStart, handler.HandlerEnd)
                    select handler; 
                if (encl.IsEmpty())
                {
                    // X4 prints the offset as four upper-case hex digits; offset 26 becomes 001A.
                    errorMessages.Add(string.Format("rethrow instruction [{0:X4}] is not within a catch handler", instr.Offset));
                }
            }
            return new VerifyResult(errorMessages);
        }
        
        /// <summary>
        /// A ret instruction is not valid within a protected block, a filter or a handler.
        /// </summary>
        private static VerifyResult VerifyRet(MethodBody body)
        {
            // Shares the region test with VerifyJmp; only the opcode passed in differs.
            var errorMessages = VerifyInstrNotInProtectedRegionOrFilterOrHandler(OpCodes.Ret, body);
            return new VerifyResult(errorMessages);
        }
        
        /// <summary>
        /// A jmp instruction is not valid within a protected block, a filter or a handler.
        /// </summary>
        private static VerifyResult VerifyJmp(MethodBody body)
        {
            var errorMessages = VerifyInstrNotInProtectedRegionOrFilterOrHandler(OpCodes.Jmp, body);
            return new VerifyResult(errorMessages);
        }
        
        /// <summary>
        /// Each matching instruction is tested against every exception entry, and against the try,
        /// filter and handler ranges of that entry separately. One ret can therefore yield several
        /// messages: a ret inside a try block guarded by two catch entries is reported once per
        /// entry, because both entries share that try range.
        /// </summary>
        private static List<string> VerifyInstrNotInProtectedRegionOrFilterOrHandler(OpCode opCode, MethodBody body)
        {
            var errorMessages = new List<string>();
            var instructions = from instr in body.Instructions where instr.OpCode == opCode select instr;
            foreach (var instr in instructions)
            {
                foreach (var handler in body.ExceptionHandlers)
                {
                    if (IsInstructionBetween(instr, handler.TryStart, handler.TryEnd))
                    {
                        errorMessages.Add(string.Format("{0} instr [{1:X4}] should not be within protected block [{2:X4}, {3:X4}]", opCode.Name, instr.Offset, handler.TryStart.Offset, handler.TryEnd.Offset));
                    }
                    
                    // The filter range is examined only for filtered entries; for other entry
                    // types the filter bounds are ignored.
                    if (handler.HandlerType == ExceptionHandlerType.Filter && IsInstructionBetween(instr, handler.FilterStart, handler.FilterEnd))
                    {
                        errorMessages.Add(string.Format("{0} instr [{1:X4}] should not be within filter [{2:X4}, {3:X4}]", opCode.Name, instr.Offset, handler.FilterStart.Offset, handler.FilterEnd.Offset));
                    }
                    
                    if (IsInstructionBetween(instr, handler.HandlerStart, handler.HandlerEnd))
                    {
                        errorMessages.Add(string.Format("{0} instr [{1:X4}] should not be within handler [{2:X4}, {3:X4}]", opCode.Name, instr.Offset, handler.HandlerStart.Offset, handler.HandlerEnd.Offset));
                    }
                }
            }
            return errorMessages;
        }
        
        /// <summary>
        /// The endfilter instruction is always valid provided it's within a filter block (and is the last instruction).
        /// </summary>
        private static VerifyResult VerifyEndFilter(MethodBody body)
        {
            var errorMessages = new List<string>();
            var endfilterInstructions = from i in body.Instructions where i.OpCode == OpCodes.Endfilter select i;
            foreach (var instr in endfilterInstructions)
            {
                // Collects every filtered entry whose filter range covers this endfilter. Zero
                // matches, one match and several matches are each handled below.
                IEnumerable<ExceptionHandler> encl = from handler in body.ExceptionHandlers 
                    where handler.HandlerType == ExceptionHandlerType.Filter && IsInstructionBetween(instr, handler.FilterStart, handler.FilterEnd)
                    select handler;
                if (encl.IsEmpty())
                {
                    errorMessages.Add(string.Format("endfilter instr [{0:X4}] is not within a filter block", instr.Offset));
                }
                else if (encl.Count() > 1)
                {
                    errorMessages.Add(string.Format("endfilter instr [{0:X4}] is within more than one filter block", instr.Offset));
                }
                else
                {
                    // With exactly one enclosing filter, FilterEnd is the exclusive end, so
                    // FilterEnd.Previous is the filter's last instruction and must be this
                    // endfilter; an endfilter earlier in the filter is reported.
                    var blk = encl.First();
                    if (blk.FilterEnd.Previous != instr)
                    {
                        errorMessages.Add(string.Format("endfilter instr [{0:X4}] is not the lexically last instruction in filter [{1:X4}, {2:X4}]", instr.Offset, blk.FilterStart.Offset, blk.FilterEnd.Offset));
                    }
                }
            }
            return new VerifyResult(errorMessages);
        }

        /// <summary>
        /// The endfinally instruction is only valid if the innermost block containing it is a finally or fault handler.
        /// </summary>
        private static VerifyResult VerifyEndFinally(MethodBody body)
        {
            var errorMessages = new List<string>();
            var endfinallyInstructions = from i in body.Instructions where i.OpCode == OpCodes.Endfinally select i;
            foreach (var instr in endfinallyInstructions)
            {
                // For every entry, describes its try, filter and handler ranges with two flags:
                // whether instr lies inside, and whether ending there with endfinally is allowed.
                // Only the handler range of a finally or fault entry is allowed, and a filter
                // range can match only for filtered entries.
                var locations = from handler in body.ExceptionHandlers
                    select new[]
                           {
                               new
                               {
                                   within = IsInstructionBetween(instr, handler.TryStart, handler.TryEnd),
                                   start = handler.TryStart,
                                   end = handler.TryEnd,
                                   isValidLoc = false,
                               },
                               new
                               {
                                   within = handler.HandlerType == ExceptionHandlerType.Filter && IsInstructionBetween(instr, handler.FilterStart, handler.FilterEnd),
                                   start = handler.FilterStart,
                                   end = handler.FilterEnd,
                                   isValidLoc = false,
                               },
                               new
                               {
                                   within = IsInstructionBetween(instr, handler.HandlerStart, handler.HandlerEnd),
                                   start = handler.HandlerStart,
                                   end = handler.HandlerEnd,
                                   isValidLoc = handler.HandlerType == ExceptionHandlerType.Finally || handler.HandlerType == ExceptionHandlerType.Fault,
                               }
                           };

                // Flattens the ranges of all entries and keeps those that contain instr. Sorting
                // by latest start, then earliest end, puts the innermost range first. Example:
                // with a finally handler at [0010, 0030) and a catch handler nested in it at
                // [0018, 0020), an endfinally at 001A matches both, the catch sorts first and the
                // instruction is reported.
                var encls = (from loc in locations
                             from loc1 in loc
                             where loc1.within
                             orderby loc1.start.Offset descending, loc1.end.Offset ascending   //Order them so that the first one (if any), is the innermost protected block containing `instr`
                             select loc1).ToList();
                
                // Is it within one block (at least)?
                if (encls.IsEmpty())
                { 
                    // An endfinally outside every range of every entry, including all try blocks,
                    // is reported here, and the innermost test is skipped.
                    errorMessages.Add(string.Format("endfinally instruction [{0:X4}] is not within a handler", instr.Offset));
                    continue;
                }
                
                // Is the inner-most block a finally or fault (and not try or catch or filter)?
                var encl = encls.First();
                // Only the innermost range decides; an enclosing finally further out does not make
                // an endfinally in a nested try or catch acceptable.
                if (! encl.isValidLoc)
                {
                    errorMessages.Add(string.Format("endfinally instruction [{0:X4}] is not within an innermost finally or fault handler", instr.Offset));
                    continue;
                }
            }
            return new VerifyResult(errorMessages);
        }
        
        /// <summary>
        /// A leave instruction may not escape a filter, finally or fault handler.  Its target must lie within the same protected block,
        /// an enclosing protected block, at the start of a disjoint protected block, or within no protected block at all; from a catch or
        /// filtered handler it may also target that handler or its protected block.  A leave into a protected block (other than to its
        /// first instruction) must come from within that protected block or its catch or filtered handler.
        /// </summary>
        private static VerifyResult VerifyLeave(MethodBody body)
        {
            var errorMessages = new List<string>();
            var leaveInstructions = from instr in body.Instructions where instr.OpCode == OpCodes.Leave || instr.OpCode == OpCodes.Leave_S select instr;
            foreach (var source in leaveInstructions)
            {
                // For leave and leave.s, Cecil stores the branch target as a single Instruction
                // operand.
                var target = (Instruction) source.Operand;
                
                // Because && binds tighter than ||, an entry matches in one of two ways. Either it
                // is a finally or fault entry (any type other than catch and filter) whose handler
                // range holds the leave but not its target, or it is a filtered entry whose filter
                // range holds the leave but not its target. The handler body of a filtered entry
                // is not tested here.
                IEnumerable<ExceptionHandler> sourceHandlers = from handler in body.ExceptionHandlers
                    where handler.HandlerType != ExceptionHandlerType.Catch && handler.HandlerType != ExceptionHandlerType.Filter
                              && IsInstructionBetween(source, handler.HandlerStart, handler.HandlerEnd) && !IsInstructionBetween(target, handler.HandlerStart, handler.HandlerEnd)
                          || handler.HandlerType == ExceptionHandlerType.Filter
                              && IsInstructionBetween(source, handler.FilterStart, handler.FilterEnd) && !IsInstructionBetween(target, handler.FilterStart, handler.FilterEnd)
                    select handler;

                // Can't have a target outside a filter, finally or fault handler if inside it
                foreach (var handler in sourceHandlers)
                {
                    // One message is added per region the leave escapes, so a leave that crosses
                    // out of two nested finally handlers is reported twice.
                    errorMessages.Add(string.Format("{0} instruction [{1:X4}] is within a filter, finally or fault handler, but its target [{2:X4}] is not",
                        source.OpCode.Name, source.Offset, target.Offset));
                }

                // Now find the set of *all* handlers whose protected block contains our target.
                var targetHandlers = (from handler in body.ExceptionHandlers
                                      where IsInstructionBetween(target, handler.TryStart, handler.TryEnd)
                                      select handler).ToList();

                // For every protected block containing source, the target must be within the same block, an enclosing block,
                // at the start of a disjoint block, or within no protected block at all.
                foreach (var handler in from hh in body.ExceptionHandlers where IsInstructionBetween(source, hh.TryStart, hh.TryEnd) select hh)
                {
                    // Passes at once when the target lies in no protected block at all, or inside
                    // this same try range.
                    var isOK = targetHandlers.IsEmpty() || IsInstructionBetween(target, handler.TryStart, handler.TryEnd);
                    // IsNestedWithin takes the outer range first, so this selects the target-side
                    // entries whose try range strictly encloses the source's try range, compared
                    // on raw exclusive end offsets.
                    var enclosing = targetHandlers.Where(hh => IsNestedWithin(hh.TryStart.Offset, hh.TryEnd.Offset, handler.TryStart.Offset, handler.TryEnd.Offset));
                    // Every entry in targetHandlers already contains the target, so this clause
                    // passes whenever an enclosing try range exists and the target lies outside
                    // the source's own block.
                    isOK = isOK || !IsInstructionBetween(target, handler.TryStart, handler.TryEnd) && enclosing.Any(hh => IsInstructionBetween(target, hh.TryStart, hh.TryEnd));
                    var disjoint = targetHandlers.Where(hh => AreDisjoint(handler.TryStart.Offset, handler.TryEnd.Offset, hh.TryStart.Offset, hh.TryEnd.Offset));
                    // A disjoint try range is acceptable only when the leave lands exactly on its
                    // first instruction.
                    isOK = isOK || disjoint.Any(hh => hh.TryStart == target);
                    if (! isOK)
                    {
                        errorMessages.Add(string.Format("{0} instruction [{1:X4}] is within a protected region, but its target [{2:X4}] is not within the same region, a disjoint region, an enclosing region, or no region at all", source.OpCode.Name, source.Offset, target.Offset));
                    }
                }

                // For every catch or filtered handler containing source, the target must be within that handler or its protected block,
                // an enclosing block, at the start of a disjoint block, or within no protected block at all.
                foreach (var handler in from hh in body.ExceptionHandlers
                                        where (hh.HandlerType == ExceptionHandlerType.Catch || hh.HandlerType == ExceptionHandlerType.Filter) && IsInstructionBetween(source, hh.HandlerStart, hh.HandlerEnd)
                                        select hh)
                {
                    // Same ladder of accepted targets as the loop above, but measured from a catch
                    // or filtered handler body. The target may also stay inside that handler or
                    // return into its own try range, and here an enclosing try range on its own is
                    // enough.
                    var isOK = targetHandlers.IsEmpty();
                    isOK = isOK || IsInstructionBetween(target, handler.HandlerStart, handler.HandlerEnd);
                    isOK = isOK || IsInstructionBetween(target, handler.TryStart, handler.TryEnd);
                    // Selects the target-side try ranges that strictly enclose the try range this
                    // handler protects.
                    var enclosing = targetHandlers.Where(hh => IsNestedWithin(hh.TryStart.Offset, hh.TryEnd.Offset, handler.TryStart.Offset, handler.TryEnd.Offset));
                    isOK = isOK || enclosing.IsNotEmpty();
                    var disjoint = targetHandlers.Where(hh => AreDisjoint(handler.TryStart.Offset, handler.TryEnd.Offset, hh.TryStart.Offset, hh.TryEnd.Offset));
                    isOK = isOK || disjoint.Any(hh => hh.TryStart == target);
                    if (! isOK)
                    {
                        errorMessages.Add(string.Format("{0} instruction [{1:X4}] is within a catch or filtered handler, but its target [{2:X4}] is not within the same handler, or within the associated protected block, or within an an enclosing protected block, or a disjoint protected block, or no protected block at all", source.OpCode.Name, source.Offset, target.Offset));
                    }
                }
                
                // Can't target a filter+ unless inside the filter
                foreach (var eh in body.ExceptionHandlers)
                {
                    // Entering a filter from outside it is reported, even when the leave sits in
                    // the same entry's try block or handler.
                    if (eh.HandlerType == ExceptionHandlerType.Filter && IsInstructionBetween(target, eh.FilterStart, eh.FilterEnd) && !IsInstructionBetween(source, eh.FilterStart, eh.FilterEnd))
                    {
                        errorMessages.Add(string.Format("{0} target instruction [{1:X4}] is within filter [{2:X4}, {3:X4}], but {0} [{4:X4}] is not within the same handler", 
                            source.OpCode.Name, target.Offset, eh.FilterStart.Offset, eh.FilterEnd.Offset, source.Offset));
                    }
                    
                    // Entering any handler body from outside it is reported whatever the handler
                    // type; a leave that stays within the same handler body passes.
                    if (IsInstructionBetween(target, eh.HandlerStart, eh.HandlerEnd) && !IsInstructionBetween(source, eh.HandlerStart, eh.HandlerEnd))
                    {
                        errorMessages.Add(string.Format("{0} target instruction [{1:X4}] is within handler [{2:X4}, {3:X4}], but {0} [{4:X4}] is not within the same handler", 
                            source.OpCode.Name, target.Offset, eh.HandlerStart.Offset, eh.HandlerEnd.Offset, source.Offset));
                    }
                }
                
                // Can't target a protected region (other than its first instruction) unless inside the protected region or its catch or filtered handler:
                foreach (var eh in from h in body.ExceptionHandlers where IsInstructionBetween(target, h.TryStart, h.TryEnd) && h.TryStart != target select h)
                {
                    // Only entries whose try range holds the target somewhere after its first
                    // instruction reach this test. Jumping into the middle of a try is allowed
                    // only from inside that try, or from the body of its catch or filtered
                    // handler.
                    var isOK = IsInstructionBetween(source, eh.TryStart, eh.TryEnd)
                              || (eh.HandlerType == ExceptionHandlerType.Catch || eh.HandlerType == ExceptionHandlerType.Filter) && IsInstructionBetween(source, eh.HandlerStart, eh.HandlerEnd);
                    if (! isOK)
                    {
                        errorMessages.Add(string.Format("{0} target instruction [{1:X4}] is within protected region [{2:X4}, {3:X4}] (and not the first instruction), but {0} [{4:X4}]is not within the same protected region or the associated catch handler or filtered handler", 
                            source.OpCode.Name, target.Offset, eh.TryStart.Offset, eh.TryEnd.Offset, source.Offset));
                    }
                }
            }
            return new VerifyResult(errorMessages);
        }

        /// <summary>
        /// Every exception entry must have a protected block and a handler.  A filter must lie before its handler, end right at the handler
        /// start and finish with endfilter; only filtered handlers may have a filter.  The protected block, filter and handler of an entry
        /// must be pairwise disjoint, and each pair of entries must nest, be disjoint, or share a protected block with catch or filtered handlers.
        /// </summary>
        private static VerifyResult VerifyProtectedBlocks(MethodBody body)
        {
            var errorMessages = new List<string>();
            // Without exception entries there is nothing to check, and an empty message list means
            // valid.
            if (! body.HasExceptionHandlers)
            {
                return new VerifyResult(errorMessages);
            }
            
            // No TryStart or TryEnd or HandlerStart or HandlerEnd is null
            var invalidEntries = body.ExceptionHandlers.Where(eh => eh.TryStart == null || eh.TryEnd == null || eh.HandlerStart == null || eh.HandlerEnd == null).ToList();
            // Each incomplete entry gets one message naming whichever part is missing. Both notes
            // appear when both parts are missing, and an empty string fills the unused slot.
            foreach (var invalidEntry in invalidEntries)
            {
                errorMessages.Add(string.Format("Invalid exception handler: {0} {1}", 
                    invalidEntry.TryStart == null || invalidEntry.TryEnd == null ? "No protected (try) block." : "",
                    invalidEntry.HandlerStart == null || invalidEntry.HandlerEnd == null ? "No handler region." : ""));
            }
            
            // Remove invalids (buggy handler datastructures) to prevent NPEs later on and enable doing AT LEAST other tests
            var exceptionEntries = body.ExceptionHandlers.Except(invalidEntries);
            
            // filterstart is always before handlerstart (if filter exists)
            foreach (var eh in from h in exceptionEntries where h.FilterStart != null && h.FilterStart.Offset >= h.HandlerStart.Offset select h)
            {
                // Compares offsets numerically, so an entry whose FilterStart is at or after its
                // HandlerStart is reported. exceptionEntries is a deferred Except query, so each
                // loop below evaluates it again.
                errorMessages.Add(string.Format("The filterstart [{0:X4}] for protected block [{1:X4}, {2:X4}] is not located before the handler [{3:X4}]", eh.FilterStart.Offset, eh.TryStart.Offset, eh.TryEnd.Offset, eh.HandlerStart.Offset));
            }

            // filterend if specified is the handlerstart
            foreach (var eh in from h in exceptionEntries where h.FilterEnd != null && !ReferenceEquals(h.FilterEnd, h.HandlerStart) select h)
            {
                // Uses reference equality: the filter must end exactly where the handler begins,
                // with no instructions between them.
                errorMessages.Add(string.Format("The filter for exception entry [{0:X4}, {1:X4}] does not contain all instructions up to (but not including) that specified by handlerstart.", eh.TryStart.Offset, eh.TryEnd.Offset));
            }
            foreach (var eh in from h in exceptionEntries where h.FilterEnd != null && h.FilterEnd.Previous.OpCode != OpCodes.Endfilter select h)
            {
                // FilterEnd is exclusive, so FilterEnd.Previous is the filter's last instruction.
                errorMessages.Add(string.Format("The last instruction in filter [[{0:X4}, {1:X4}] is not endfilter.", eh.FilterStart.Offset, eh.FilterEnd.Offset));
            }
            
            // Regions are pairwise disjoint (i ... j ... i ... j):
            foreach (var exceptionEntry in exceptionEntries)
            {
                // PreviousInstr turns each exclusive end into the last contained instruction,
                // because AreDisjoint compares inclusive offsets. Example: a try whose last
                // instruction is at 000E and a handler starting at 0010 give 000E < 0010, so they
                // are disjoint; the raw end 0010 would not be. A filter with both bounds null
                // drops out of the comparison.
                var isDisjoint = AreRegionsPairwiseDisjoint(exceptionEntry.TryStart, PreviousInstr(exceptionEntry.TryEnd), 
                                                            exceptionEntry.FilterStart, PreviousInstr(exceptionEntry.FilterEnd), 
                                                            exceptionEntry.HandlerStart, PreviousInstr(exceptionEntry.HandlerEnd));
                if (! isDisjoint)
                {
                    // A missing filter bound is passed as a null int?, which formats as an empty
                    // field.
                    errorMessages.Add(string.Format("The protected block [{0:X4}, {1:X4}] filter [{2:X4}, {3:X4}] and handler [{4:X4}, {5:X4}] regions are not pairwise disjoint.",
                        exceptionEntry.TryStart.Offset, exceptionEntry.TryEnd.Offset, exceptionEntry.FilterStart == null ? (int?)null : exceptionEntry.FilterStart.Offset, exceptionEntry.FilterEnd == null ? (int?)null : exceptionEntry.FilterEnd.Offset, exceptionEntry.HandlerStart.Offset, exceptionEntry.HandlerEnd.Offset));
                }
            }

            // Pairs of exception entries should be nested, disjoint or mutually protect (same protected block with catch or filtered handlers):
            var pairs = exceptionEntries.Select((h, index) => new { Key = h, Uniques = exceptionEntries.Skip(index+1)}).SelectMany(pairDef => pairDef.Uniques.Select(u => new { left = pairDef.Key, right = u})).ToList();
            // Each unordered pair of entries appears once, built by pairing every entry with the
            // entries after it. Four entries give six pairs, and no entry is paired with itself.
            foreach (var pair in pairs)
            {
                var left = pair.left;
                var right = pair.right;

                // A pair passes if any of three tests succeeds, tried in order: one entry nests
                // inside the other, all six ranges are disjoint, or the two entries share a try
                // block.
                var allAreOK = Rule_IsExceptionEntryPairNested(left, right);
                if (! allAreOK)
                {
                    // All six ranges of both entries must be mutually disjoint, which also
                    // compares each entry's own ranges against each other, as the loop above
                    // already did.
                    allAreOK = AreRegionsPairwiseDisjoint(left.TryStart, PreviousInstr(left.TryEnd),
                                                          left.FilterStart, PreviousInstr(left.FilterEnd),
                                                          left.HandlerStart, PreviousInstr(left.HandlerEnd),
                                                          right.TryStart, PreviousInstr(right.TryEnd),
                                                          right.FilterStart, PreviousInstr(right.FilterEnd),
                                                          right.HandlerStart, PreviousInstr(right.HandlerEnd));
                }
                // Entries with identical try offsets may share that block only when both are catch
                // or filtered entries whose filter and handler ranges do not overlap. The shared
                // try range itself is left out of this comparison.
                if (! allAreOK && left.TryStart.Offset == right.TryStart.Offset && left.TryEnd.Offset == right.TryEnd.Offset)
                {
                    allAreOK = (left.HandlerType == ExceptionHandlerType.Catch || left.HandlerType == ExceptionHandlerType.Filter)
                               && (right.HandlerType == ExceptionHandlerType.Catch || right.HandlerType == ExceptionHandlerType.Filter)
                               && AreRegionsPairwiseDisjoint(left.FilterStart, PreviousInstr(left.FilterEnd),
                                                             left.HandlerStart, PreviousInstr(left.HandlerEnd),
                                                             right.FilterStart, PreviousInstr(right.FilterEnd),
                                                             right.HandlerStart, PreviousInstr(right.HandlerEnd));
                }
                if (! allAreOK)
                {
                    errorMessages.Add(string.Format("The exception entry pair [{0:X4}, {1:X4}, {2:X4}] and [{3:X4}, {4:X4}, {5:X4}] neither nest, nor are disjoint, nor mutually protect.", left.TryStart.Offset, left.FilterStart == null ? (int?)null : left.FilterStart.Offset, left.HandlerStart.Offset, right.TryStart.Offset, right.FilterStart == null ? (int?)null : right.FilterStart.Offset, right.HandlerStart.Offset));
                }
            }

            // Entries that don't have any filter do not have a filterstart and don't have a filterend
            foreach (var eh in exceptionEntries.Where(h => h.HandlerType != ExceptionHandlerType.Filter && (h.FilterStart != null || h.FilterEnd != null)))
            {
                // Any non-filtered entry that carries either filter bound is reported once, even
                // when both bounds are set.
                errorMessages.Add(string.Format("The protected block [{0:X4}, {1:X4}] has a filter but no filtered handler.", eh.TryStart.Offset, eh.TryEnd.Offset));
            }

            return new VerifyResult(errorMessages);
        }

        /// <summary>
        /// True when the inner range lies within the outer without being identical to it; it may
        /// share one boundary but not both. Example: outer (0000, 0020) contains (0000, 0010) and
        /// (0004, 0020), but not (0000, 0020). Bounds are compared as given, so the caller decides
        /// whether ends are inclusive or exclusive.
        /// </summary>
        private static bool IsNestedWithin(int outerStart, int outerEnd, int innerStart, int innerEnd)
        {
            return (outerStart <= innerStart && innerEnd < outerEnd) || ( outerStart < innerStart && innerEnd <= outerEnd);
        }
        /// <summary>
        /// Instruction overload that compares the offsets of the given instructions as inclusive
        /// bounds.
        /// </summary>
        private static bool AreDisjoint(Instruction firstStart, Instruction firstEnd, Instruction secondStart, Instruction secondEnd)
        {
            return AreDisjoint(firstStart.Offset, firstEnd.Offset, secondStart.Offset, secondEnd.Offset);
        }

        /// <summary>
        /// True only when both ranges are well formed, with start not after end, and one ends
        /// strictly before the other starts. Example: (0, 5) and (6, 9) are disjoint, while (0, 5)
        /// and (5, 9) share offset 5 and are not. A reversed range such as (9, 0) is never disjoint
        /// from anything.
        /// </summary>
        private static bool AreDisjoint(int firstStart, int firstEnd, int secondStart, int secondEnd)
        {
            return (firstStart <= firstEnd && secondStart <= secondEnd)
                    && (firstStart < secondStart && firstEnd < secondStart || secondStart < firstStart && secondEnd < firstStart);
        }
        /// <summary>
        /// Plain negation, so a malformed range also counts as not disjoint.
        /// </summary>
        private static bool AreNotDisjoint(int firstStart, int firstEnd, int secondStart, int secondEnd)
        {
            return ! AreDisjoint (firstStart, firstEnd, secondStart, secondEnd);
        }

        /// <summary>
        /// Takes a flat list of inclusive bounds (start, end, start, end, and so on) and reports
        /// whether every region is disjoint from every other region.
        /// </summary>
        private static bool AreRegionsPairwiseDisjoint(params Instruction[] startsAndEnds)
        {
            // Null or no regions means nothing can overlap.
            if (startsAndEnds == null || startsAndEnds.Length == 0)
                return true;

            // An unpaired bound cannot form a region, so an odd count throws rather than being
            // ignored.
            if (startsAndEnds.Length % 2 == 1)
            {
                throw new ArgumentException("An even number of arguments is expected.");
            }
            // Even positions are starts and odd positions are ends.
            var starts = startsAndEnds.Where((instr, index) => (index & 1) == 0).ToList();
            var ends = startsAndEnds.Where((instr, index) => (index & 1) == 1).ToList();

            // A null bound maps to int.MinValue, which no real offset can equal because IL offsets
            // are never negative.
            var regions = Enumerable.Zip(starts, ends, (s, e) => new { start = s == null ? int.MinValue : s.Offset, end = e == null ? int.MinValue : e.Offset});
            
            // A region with exactly one null bound throws instead of being skipped, so callers
            // must pass an absent filter as two nulls.
            if (regions.Any(r => (r.start == int.MinValue || r.end == int.MinValue) && r.start != r.end))
            {
                throw new ArgumentException("Null elements were given, but they do not create a complete region.");
            }
            // Fully absent regions are dropped; ToList fixes the sequence so the Skip below reads
            // the same items each time.
            regions = regions.Where(r => r.start != int.MinValue).ToList();

            // Pairs each region with the regions after it, so each pair is compared once; a single
            // remaining region yields true.
            var pairs = regions.Select((r, index) => new {Key = r, Uniques = regions.Skip(index + 1)}).ToList();
            
            return pairs.All(pair => pair.Uniques.All(u => AreDisjoint(pair.Key.start, pair.Key.end, u.start, u.end)));
        }

        /// <summary>
        /// Steps back from an exclusive end to the last instruction inside the range; an absent
        /// bound stays null.
        /// </summary>
        private static Instruction PreviousInstr(Instruction instr)
        {
            return instr == null ? null : instr.Previous;
        }
        /// <summary>
        /// Returns the offset of the instruction before instr, or null when instr is null.
        /// </summary>
        private static int? PreviousInstrOffset(Instruction instr)
        {
            return instr == null ? (int?)null : instr.Previous.Offset;
        }

        /// <summary>
        /// Decides whether one entry encloses the other: true when the try or handler range of one
        /// entry strictly encloses, through IsNestedWithin, every present range of the other. Raw
        /// exclusive end offsets are used on both sides. Example: left try (0000, 0040) encloses
        /// right try (0004, 0010) and right handler (0010, 0020), so the pair nests. A filter range
        /// is never the enclosing range, though a present filter must itself be enclosed.
        /// </summary>
        private static bool Rule_IsExceptionEntryPairNested(ExceptionHandler left, ExceptionHandler right)
        {
            // Maps an absent filter bound to null so that row can be skipped below.
            Func<Instruction, int?> offset = i => i == null ? (int?) null : i.Offset;
            var leftEntries = new[]
                              {
                                  new {isFilter = false, start = new int?(left.TryStart.Offset), end = new int?(left.TryEnd.Offset)},
                                  new
                                  {
                                      isFilter = true,
                                      start = offset(left.FilterStart),
                                      end = offset(left.FilterEnd)
                                  },
                                  new
                                  {
                                      isFilter = false,
                                      start = new int?(left.HandlerStart.Offset),
                                      end = new int?(left.HandlerEnd.Offset)
                                  }
                              };
            var rightEntries = new[]
                               {
                                   new
                                   {
                                       isFilter = false,
                                       start = new int?(right.TryStart.Offset),
                                       end = new int?(right.TryEnd.Offset)
                                   },
                                   new
                                   {
                                       isFilter = true,
                                       start = offset(right.FilterStart),
                                       end = offset(right.FilterEnd)
                                   },
                                   new
                                   {
                                       isFilter = false,
                                       start = new int?(right.HandlerStart.Offset),
                                       end = new int?(right.HandlerEnd.Offset)
                                   }
                               };

            // True when one of left's try or handler ranges encloses all of right's present
            // ranges; isRightInLeft below is the mirror test with the sides swapped.
            var isLeftInRight = leftEntries.Any(le =>
                                                        {
                                                            if (le.isFilter)
                                                            {
                                                                return false;
                                                            }
                                                            // Only right-hand rows with a start are checked, so
                                                            // the filter row is skipped when FilterStart is
                                                            // null.
                                                            return rightEntries.Where(re => re.start.HasValue).All(re => IsNestedWithin(le.start.Value, le.end.Value, re.start.Value, re.end.Value));
                                                        });
            var isRightInLeft = rightEntries.Any(re =>
                                                         {
                                                             if (re.isFilter)
                                                             {
                                                                 return false;
                                                             }
                                                             return leftEntries.Where(le => le.start.HasValue).All(le => IsNestedWithin(re.start.Value, re.end.Value, le.start.Value, le.end.Value));
                                                         });

            // Enclosure in either direction is enough.
            if (!isLeftInRight) return isRightInLeft;
            return true;
        }

        /// <summary>
        /// A branch instruction and its target(s) must lie within the same protected block, filter and handler regions.
        /// </summary>
        private static VerifyResult VerifyBranches(MethodBody body)
        {
            var errorMessages = new List<string>();

            // A switch operand is Cecil's array of case-target instructions, and every other
            // listed branch has one Instruction operand. The targets are recomputed for each row
            // built below.
            Func<Instruction, Instruction[]> getInstrTargets = instr => instr.OpCode == OpCodes.Switch ? (Instruction[]) instr.Operand : new[] {(Instruction) instr.Operand};

            // Builds one row per branch instruction and exception entry, holding that entry's try,
            // filter and handler ranges. A method without exception entries produces no rows and
            // so no messages from this check.
            var branches = from i in body.Instructions 
                           where BranchInstructions.Any(code => code == i.OpCode)
                           from eh in body.ExceptionHandlers
                           select new []
                                  {
                                      new {instr = i, name = "protected block", start = eh.TryStart, end = eh.TryEnd, targets = getInstrTargets(i)},
                                      new {instr = i, name = "filter", start = eh.FilterStart, end = eh.FilterEnd, targets = getInstrTargets(i)},
                                      new {instr = i, name = "handler", start = eh.HandlerStart, end = eh.HandlerEnd, targets = getInstrTargets(i)}
                                  };
            // Reports a range that contains the branch while any of its targets lies outside it;
            // ranges with a null bound, such as a missing filter, are skipped. A branch out of a
            // try block shared by two catch entries is reported once per entry.
            var instrNotFallingThroughInValidBlocks = from ebs in branches
                                                      from eb in ebs
                                                      where eb.start != null && eb.end != null && IsInstructionBetween(eb.instr, eb.start, eb.end)
                                                      where eb.targets.Any(t => !IsInstructionBetween(t, eb.start, eb.end))
                                                      select eb; 
            foreach (var eb in instrNotFallingThroughInValidBlocks)
            {
                errorMessages.Add(string.Format("The {0} [{1:X4}, {2:X4}] contains branch instruction [{3:X4}], but not its target(s)!", eb.name, eb.start.Offset, eb.end.Offset, eb.instr.Offset));
            }


            // The second pass looks only at try ranges.
            var instrNotFallingThroughInTargetBlocks = from i in body.Instructions 
                                                       where BranchInstructions.Any(code => code == i.OpCode)
                                                       from eh in body.ExceptionHandlers
                           select new {instr = i, name = "protected block", start = eh.TryStart, end = eh.TryEnd, targets = getInstrTargets(i)};
            // A target inside a try range, other than its first instruction, reached by a branch
            // from outside that range is reported; entering exactly at TryStart is allowed.
            var instrNotFallingThroughInNotIntersectingBlocks = from eb in instrNotFallingThroughInTargetBlocks
                                                                where eb.targets.Any(t => t != eb.start && IsInstructionBetween(t, eb.start, eb.end))
                                                                where ! IsInstructionBetween(eb.instr, eb.start, eb.end)
                                                                select eb; 
            foreach (var eb in instrNotFallingThroughInNotIntersectingBlocks )
            {
                errorMessages.Add(string.Format("The {0} [{1:X4}, {2:X4}] contains a target for branch instruction [{3:X4}], but not the branch instruction itself.", eb.name, eb.start.Offset, eb.end.Offset, eb.instr.Offset));
            }

            // The third pass covers filter and handler ranges, where no entry point is exempt:
            // even a branch to the first instruction is reported unless the branch sits in the
            // same range.
            var instrNotFallingThroughInTargetBlocksOnly = from i in body.Instructions 
                                                       where BranchInstructions.Any(code => code == i.OpCode)
                                                       from eh in body.ExceptionHandlers
                           select new []
                                  {
                                      new {instr = i, name = "filter", start = eh.FilterStart, end = eh.FilterEnd, targets = getInstrTargets(i)},
                                      new {instr = i, name = "handler", start = eh.HandlerStart, end = eh.HandlerEnd, targets = getInstrTargets(i)}
                                  };
            var instrNotFallingThroughInNotIntersectingBlocks2 = from ebs in instrNotFallingThroughInTargetBlocksOnly
                                                                from eb in ebs
                                                                where eb.start != null && eb.end != null && eb.targets.Any(t => IsInstructionBetween(t, eb.start, eb.end))
                                                                where ! IsInstructionBetween(eb.instr, eb.start, eb.end)
                                                                select eb; 
            foreach (var eb in instrNotFallingThroughInNotIntersectingBlocks2)
            {
                errorMessages.Add(string.Format("The {0} [{1:X4}, {2:X4}] contains a target for branch instruction [{3:X4}], but not the branch instruction itself.", eb.name, eb.start.Offset, eb.end.Offset, eb.instr.Offset));
            }

            return new VerifyResult(errorMessages);
        }
        
        private static VerifyResult VerifyFallThrough(MethodBody body)
        {
            var errorMessages = new List<string>();
            
            // Get a list of all NOfallthru instructions from try catch and handler
            Func<ExceptionHandler, IEnumerable<Instruction>> filterAndHandlerStarts = eh =>
                                                                     new[]
                                                                     {
                                                                         eh.FilterStart,
                                                                         eh.HandlerStart
                                                                     };
            // Collects the filter and handler starts of every entry, ignoring absent filters. A
            // start that is the method's first instruction has no Previous and is reported with a
            // message that carries no offset.
            var notFallThroughInNormalBlocks = body.ExceptionHandlers.SelectMany(filterAndHandlerStarts).Where (i => i != null).Where (i => i.Previous == null);
            foreach (var instr in notFallThroughInNormalBlocks)
            {
                errorMessages.Add("A handler or filter is at the beginning of the method.");
            }
            
            // Starts already reported above are excluded here, which also keeps fallsThrough from
            // reading a null Previous.
            Func<Instruction, bool> isNotTriviallyMeaninglessFilterOrHandler = instr => instr != null && instr.Previous != null;
            // The instruction just before a filter or handler must end control flow, such as
            // leave.s, endfinally, throw or rethrow. Anything else, including a conditional
            // branch, lets execution run on into the region and is reported.
            Func<Instruction, bool> fallsThrough = instr => InstrsThatDontFallThrough.All(noFall => instr.Previous.OpCode != noFall);
            var fallThroughInNonMeaningfulBlocks = body.ExceptionHandlers.SelectMany(filterAndHandlerStarts)
                    .Where(isNotTriviallyMeaninglessFilterOrHandler)
                    .Where(fallsThrough);
            foreach (var instr in fallThroughInNonMeaningfulBlocks)
            {
                errorMessages.Add(string.Format("The filter or handler that begins at [{0:X4}] is incorrectly preceeded by an instruction that could let control flow fall through.", instr.Offset));
            }

            // End bounds are exclusive, so the Previous of each end is the last instruction inside
            // the try, filter or handler.
            Func<ExceptionHandler, IEnumerable<Instruction>> regionEnds = eh =>
                                                                     new[]
                                                                     {
                                                                         eh.TryEnd,
                                                                         eh.FilterEnd,
                                                                         eh.HandlerEnd
                                                                     };
            // Null ends are skipped, so a region that runs to the end of the method is not checked
            // here. When FilterEnd equals HandlerStart, one offending instruction can be reported
            // both above and here.
            var notFallThroughInNormalEndsBlocks = body.ExceptionHandlers.SelectMany(regionEnds).Where(i => i != null);
            // Contains relies on OpCode equality, the same comparison the All test above makes
            // with !=.
            Func<Instruction, bool> instrPrevFallsThrough = instr => !InstrsThatDontFallThrough.Contains(instr.Previous.OpCode);
            foreach (var instr in notFallThroughInNormalEndsBlocks.Where(instrPrevFallsThrough))
            {
                // The message gives the offset of that last instruction, not the offset of the end
                // bound.
                errorMessages.Add(string.Format("The protected block, filter, or handler which ends at [{0:X4}] does not end with an instruction that prevents fall through.", instr.Previous.Offset));
            }

            return new VerifyResult(errorMessages);
        }

        /// <summary>
        /// Opcodes after which control never continues to the next instruction: unconditional
        /// branches, ret, leaves, endfilter, endfinally, throw and rethrow. Used only by
        /// VerifyFallThrough.
        /// </summary>
        private static OpCode[] InstrsThatDontFallThrough = new[]{ OpCodes.Br, OpCodes.Br_S, OpCodes.Ret, OpCodes.Leave, OpCodes.Leave_S, OpCodes.Endfilter, OpCodes.Endfinally, OpCodes.Throw, OpCodes.Rethrow };
        /// <summary>
        /// Conditional and unconditional branch opcodes in long and short form, plus switch. Leave
        /// and leave.s are not listed and are checked by VerifyLeave instead. Used only by
        /// VerifyBranches.
        /// </summary>
        private static OpCode[] BranchInstructions = new[]
                                                          {
                                                              OpCodes.Beq, OpCodes.Beq_S, OpCodes.Bge, OpCodes.Bge_S, OpCodes.Bge_Un, OpCodes.Bge_Un_S, OpCodes.Bgt,
                                                              OpCodes.Bgt_S, OpCodes.Bgt_Un, OpCodes.Bgt_Un_S, OpCodes.Ble, OpCodes.Ble_S, OpCodes.Ble_Un, OpCodes.Ble_Un_S,
                                                              OpCodes.Blt, OpCodes.Blt_S, OpCodes.Blt_Un, OpCodes.Blt_Un_S, OpCodes.Bne_Un, OpCodes.Bne_Un_S, OpCodes.Br,
                                                              OpCodes.Br_S, OpCodes.Brfalse, OpCodes.Brfalse_S, OpCodes.Brtrue, OpCodes.Brtrue_S, OpCodes.Switch
                                                          };
    }
}
