/*
 * Checks a binary node tree against a BinSchema by walking each structure's children in step with
 * its schema items, with each item consuming one or more sibling nodes through a by-ref cursor.
 * Findings collect in a list instead of being thrown at once, and rejected alternatives, skipped
 * optional items and finished arrays clear that list. Values marked as pointers are gathered on
 * the way and resolved against directory elements after the document has matched.
 */
using System;
using System.Collections.Generic;
using Gartalia.DOMUtils;

namespace Gartalia.BinaryDOM {
	public class BinValidator {
		readonly BinSchema          schema;
		/// <summary>
		/// Structure whose children are being matched; errors raised without a node are attached to
		/// it.
		/// </summary>
		BinStruct          CurObj;
		/// <summary>
		/// Schema item being matched; null at the top of a check, where no enclosing item applies.
		/// </summary>
		BinSchemaItem      CurItem;
		BinDomQuery        query;
		BinEventHandler    handler;
		/// <summary>
		/// Pending findings. CancelErrors empties the whole list, not only the latest attempt's
		/// entries.
		/// </summary>
		readonly List<BinEventArgs> errors;
		/// <summary>
		/// Values whose item carries a pointer annotation, gathered by ValidateHardType for
		/// ValidatePointers.
		/// </summary>
		readonly List<BinValue>     pointers;

		public BinValidator( BinSchema bs ) {
			SchemaUtils.CheckLicense();
			schema = bs;
			errors = new( );
			pointers = new( );
		}

		void Error( string str ) {
			Error( CurObj, str );
		}
		void Warning( string str ) {
			Warning( CurObj, str );
		}
		void Error( BinNode obj, string str ) {
			errors.Add( new(new BinException(obj, str), SeverityType.Error) );
		}
		void Warning( BinNode obj, string str ) {
			errors.Add( new(new BinException(obj, str), SeverityType.Warning) );
		}
		void Info( BinNode obj, string str ) {
			errors.Add( new(new BinException(obj, str), SeverityType.Info) );
		}

		/// <summary>
		/// With a handler, every finding is reported and the result tells whether any was an Error.
		/// Without one, the last Error is thrown and the list is kept; Warnings and Infos alone are
		/// dropped and give false.
		/// </summary>
		bool ThrowErrors( ) {
			int i;
			bool fault = false;
			if( handler != null ) {
				for( i = 0; i < errors.Count; i++ ) {
					handler( this, errors[ i ] );
					if( errors[ i ].Severity == SeverityType.Error )
						fault = true;
				}
			}
			else {
				for( i = errors.Count - 1; i >= 0; i-- ) {
					if( errors[ i ].Severity == SeverityType.Error )
						throw errors[ i ].Exception;
				}
			}
			CancelErrors( );
			return fault;
		}
		void CancelErrors( ) {
			errors.Clear( );
		}

		public bool DetectDependencies { get; set; }

		/// <summary>
		/// Tries the schema's document descriptions in order, takes the first that matches the
		/// whole document, and resolves pointers only after such a match. Returns true when no
		/// Error was recorded.
		/// </summary>
		public bool Validate( BinDocument doc, BinEventHandler han ) {
			CurObj = null;
			CurItem = null;
			handler = han;
			query = new( ) { DetectDependencies = DetectDependencies };
			CancelErrors( );

			doc.Position = 0;
			bool ok = false;
			foreach( BinSchemaDocument etr in schema.Documents ) {
				// Once a description fits, the errors of those tried before it are dropped.
				int failed = errors.Count;
				if( ValidateType( new( etr ), doc ) ) {
					errors.RemoveRange( 0, failed );
					ok = true;
					break;
				}
			}
			if( !ok )
				Error( "Content does not correspond any descriptions" );
			else
				ValidatePointers( doc );
			query = null;
			CurObj = null;
			CurItem = null;
			// ThrowErrors may throw when there is no handler, so the pointers are cleared first. The
			// next Validate call resets handler and errors.
			pointers.Clear( );
			ok = !ThrowErrors( );
			handler = null;
			return ok;
		}

		/// <summary>
		/// Checks a structure against the named schema structure as a top-level check; pointer
		/// values met on the way are discarded, not resolved.
		/// </summary>
		public bool ValidateStructure( BinStruct str, string name, BinEventHandler han ) {
			CurObj = null;
			CurItem = null;
			handler = han;
			query = new( ) { DetectDependencies = DetectDependencies };
			CancelErrors( );

			BinSchemaStruct bss = schema.FindStructure( name );
			if( bss == null )
				Error( "Structure " + name + "is not found" );
			else if( !ValidateType( new( bss ), str ) )
				Error( "Structure does not correspond a description" );
			query = null;
			CurObj = null;
			CurItem = null;
			pointers.Clear( );
			bool ok = !ThrowErrors( );
			handler = null;
			return ok;
		}
		/// <summary>
		/// Rechecks a structure against the type recorded in its SchemaInfo, such as one set by an
		/// earlier validation.
		/// </summary>
		public bool ValidateStructure( BinStruct str, BinEventHandler han ) {
			CurObj = null;
			CurItem = null;
			handler = han;
			query = new( ) { DetectDependencies = DetectDependencies };
			CancelErrors( );

			if( str.SchemaInfo == null || str.SchemaInfo.SchemaType == null ) {
				Error( "Structure does not contain metainformation" );
				ThrowErrors( );
				return false;
			}
			if( !ValidateType( str.SchemaInfo.SchemaType, str ) )
				Error( "Structure does not correspond a description" );
			query = null;
			CurObj = null;
			CurItem = null;
			pointers.Clear( );
			bool ok = !ThrowErrors( );
			handler = null;
			return ok;
		}

		/// <summary>
		/// Runs a type check as a fresh top-level check. No enclosing CurItem means the parent's
		/// restrictions are not applied, and the caller's context comes back afterwards. The
		/// findings collected before are set aside, so a CancelErrors inside cannot drop them.
		/// </summary>
		bool ValidateStructure( BinSchemaType typ, BinNode str ) {
			BinStruct oldObj = CurObj;
			BinSchemaItem oldItem = CurItem;
			List<BinEventArgs> oldErrors = new( errors );
			CancelErrors( );
			CurObj = null;
			CurItem = null;
			bool rc = ValidateType( typ, str );
			errors.InsertRange( 0, oldErrors );
			CurObj = oldObj;
			CurItem = oldItem;
			return rc;
		}

		/// <summary>
		/// Matches a STRUCT or DOCUMENT node: its children must be consumed by the schema items in
		/// order, then the accept rule, the unmatched items' optionality and the enclosing item's
		/// restrictions are checked. A dataheap annotation accepts the node with no checks.
		/// Validity is set only on success.
		/// </summary>
		bool ValidateType( BinSchemaType typ, BinNode structure ) {
			BinSchemaInfo bsfInfo = new( CurItem, typ, false );
			if( BinSchemaUtils.AnnotationExists( bsfInfo, "dataheap" ) )
				return true;

			bool ok = true;
			structure.SchemaInfo = bsfInfo;
			switch( structure.NodeType ) {
				case BinNodeType.STRUCT:
				case BinNodeType.DOCUMENT:
					break;
				default:
					// CurObj is still the parent here, so this error is attached to the parent
					// rather than to the mismatched node.
					Error( "Type of node does not correspond schema" );
					ok = false;
					break;
			}
			if( ok ) {
				BinStruct oldObj = CurObj;
				BinSchemaStruct schstr = typ.Structure;
				CurObj = (BinStruct)structure;
				if( CurObj.Count == 0 ) {
					// CurItem is null on the top-level call, where an empty structure is an error.
					if( CurItem != null && CurItem.AllowEmpty )
						Warning( "Structure is empty" );
					else {
						Error( "Structure is empty" );
						ok = false;
					}
				}
				BinSchemaItem oldItem = CurItem;
				int n;
				BinNode node = CurObj.FirstChild;
				// A failed optional item is skipped: the structure is marked ItemRejected, all
				// pending findings are cleared, and the next item starts on the same child.
				// Example: items A (optional) and B, child [b]: A fails on b, B takes b, node
				// becomes null and n ends at 2.
				for( n = 0; n < schstr.Items.Count && node != null; n++ ) {
					CurItem = schstr.Items[ n ];
					ok = ValidateItem( ref node );
					if( !ok ) {
						CurObj.ItemRejected = true;
						if( CurItem.Optional == false ) {
							Error( "Non-optional item missed" );
							// When node is still set after this break, the branch below keeps ok
							// false without adding a second error.
							break;
						}
						CancelErrors( );
						ok = true;
					}
				}
				// The accept rule and the completeness check run only when every child was
				// consumed. Leftover children are an error of their own.
				if( node != null ) {
					if( ok )
						Error( "Structure has more nodes than its description" );
					ok = false;
				}
				else {
					if( schstr.rule != null && !query.QueryToBool( CurObj, new( schstr.rule ) ) ) {
						Error( "Accept rule failed" );
						ok = false;
					}
					for( ; n < schstr.Items.Count; n++ ) {
						CurItem = schstr.Items[ n ];
						if( CurItem.Optional == false ) {
							Error( "Structure is incomplete" );
							ok = false;
							break;
						}
					}
				}
				// The enclosing item's restrictions are evaluated with this structure as context,
				// and only after everything else has passed.
				if( ok && oldItem != null && oldItem.restrictions != null )
					if( !query.QueryToBool( CurObj, new( oldItem.restrictions ) ) ) {
						Error( "Restrictions rule failed" );
						ok = false;
					}
				CurObj = oldObj;
				CurItem = oldItem;
			}
			if( ok )
				bsfInfo.Validity = true;
			return ok;
		}

		/// <summary>
		/// Matches a structure that has no node of its own and starts at item among the parent's
		/// children. A temporary BinStruct is inserted before item, and the node each schema item
		/// starts on is appended to it so that rules have a structure to query. Afterwards the
		/// children's ParentNode points back at the parent and the temporary structure is removed.
		/// Only on success does item move past the consumed nodes.
		/// </summary>
		bool ValidateTypeImplicit( BinSchemaType typ, ref BinNode item ) {
			bool ok = true;
			BinStruct oldObj = CurObj;
			BinSchemaStruct schstr = typ.Structure;
			CurObj = new( );
			BinSchemaInfo bsfInfo = new( CurItem, typ, false );
			CurObj.SchemaInfo = bsfInfo;
			oldObj.InsertBefore( CurObj, item );
			Info( item, "Validating implicit structure by creation temporary structure in parent" );
			BinSchemaItem oldItem = CurItem;
			BinNode node = item;

			for( int n = 0; n < schstr.Items.Count && node != null; n++ ) {
				CurItem = schstr.Items[ n ];
				CurObj.AppendChild( node );
				ok = ValidateItem( ref node );
				if( !ok ) {
					CurObj.ItemRejected = true;
					if( CurItem.Optional == false ) {
						Error( "Non-optional item missed" );
						break;
					}
					CancelErrors( );
					ok = true;
				}
			}
			if( schstr.rule != null && !query.QueryToBool( CurObj, new( schstr.rule ) ) ) {
				Error( "Accept rule failed" );
				ok = false;
			}
			if( ok && oldItem.restrictions != null )
				if( !query.QueryToBool( CurObj, new( oldItem.restrictions ) ) ) {
					Error( "Restrictions rule failed" );
					ok = false;
				}
			foreach( BinNode bnd in CurObj.ChildNodes )
				bnd.ParentNode = oldObj;
			oldObj.RemoveChild( CurObj );
			CurObj.ChildNodes.Clear( );
			if( ok ) {
				item = node;
				bsfInfo.Validity = true;
			}
			CurObj = oldObj;
			CurItem = oldItem;
			return ok;
		}
		/// <summary>
		/// Matches the current schema item from binNode and moves binNode past what it consumed. A
		/// repetition expression makes the item an array of that many elements, or an unbounded one
		/// (long.MaxValue) for the any form.
		/// </summary>
		bool ValidateItem( ref BinNode binNode ) {
			bool fOk;
			bool advance = false;
			if( CurItem.rep != null ) {
				long size;
				if( BinSchemaUtils.IsAny( CurItem.rep ) )
					size = long.MaxValue;
				else
					size = query.QueryToNumber( CurObj, new( CurItem.rep ) );
				// Example: rep 3 with one value type expects one VALUEARRAY node of 3 elements;
				// with two or more types it expects 3 consecutive nodes, each matching one of
				// them.
				if( size > 0 ) {
					if( CurItem.Types.Count > 1 )
						fOk = ValidateArrayEnums( ref binNode, size );
					else if( CurItem.Types[ 0 ].TypeCode == BinTypeCode.ITEM_STRUCT )
						fOk = ValidateArrayUserType( ref binNode, size );
					else if( CurItem.restrictions != null )
						fOk = ValidateArrayHardTypeRestricted( ref binNode, CurItem.Types[ 0 ], size, new( CurItem.restrictions ) );
					else
						fOk = ValidateArrayHardType( ref binNode, CurItem.Types[ 0 ], size );
				}
				else if( CurItem.AllowEmpty ) {
					// A zero or negative size is allowed here. A single value type still has to
					// match an array node whose count equals that size, while other items consume
					// nothing.
					Warning( "Calculated size of array is zero" );
					if( CurItem.Types.Count == 1 && CurItem.Types[ 0 ].TypeCode != BinTypeCode.ITEM_STRUCT )
						fOk = ValidateArrayHardType( ref binNode, CurItem.Types[ 0 ], size );
					else
						fOk = true;
				}
				else {
					if( !CurItem.Optional )
						Error( "Calculated size of array is zero" );
					fOk = false;
				}
			}
			else if( CurItem.Types.Count > 1 )
				fOk = ValidateEnum( ref binNode );
			else if( CurItem.Types[ 0 ].TypeCode == BinTypeCode.ITEM_STRUCT ) {
				if( CurItem.Implicit )
					fOk = ValidateTypeImplicit( CurItem.Types[ 0 ], ref binNode );
				else {
					fOk = ValidateType( CurItem.Types[ 0 ], binNode );
					advance = true;
				}
			}
			else {
				fOk = ValidateHardType( CurItem.Types[ 0 ], binNode );
				advance = true;
			}
			// Array, choice and implicit matches move binNode themselves, so only the single
			// explicit structure and single value cases are advanced here.
			if( fOk && advance )
				binNode = binNode.NextSibling;
			return fOk;
		}

		/// <summary>
		/// Tries the item's types in order and keeps the first that matches. Findings from rejected
		/// alternatives stay until one succeeds, and then all pending findings are cleared.
		/// </summary>
		bool ValidateEnum( ref BinNode binNode ) {
			bool fOk = false;
			foreach( BinSchemaType bst in CurItem.Types ) {
				if( bst.TypeCode == BinTypeCode.ITEM_STRUCT ) {
					if( CurItem.Implicit ) {
						if( !ValidateTypeImplicit( bst, ref binNode ) )
							continue;
						fOk = true;
						break;
					}
					if( !ValidateType( bst, binNode ) )
						continue;
					fOk = true;
					binNode = binNode.NextSibling;
					break;
				}
				if( ValidateHardType( bst, binNode ) ) {
					fOk = true;
					binNode = binNode.NextSibling;
					break;
				}
			}
			if( !fOk )
				Error( "None of enumeration members are accepted" );
			else
				CancelErrors( );
			return fOk;
		}
		/// <summary>
		/// Checks one VALUE node for a matching value type code, byte order and item restrictions,
		/// which are evaluated with the value as context. A dataheap annotation accepts it
		/// unchecked.
		/// </summary>
		bool ValidateHardType( BinSchemaType typ, BinNode binNode ) {
			if( CurItem.AnnotationValueExists( "dataheap" ) )
				return true;

			bool ok = true;
			BinSchemaInfo bsfInfo = new( CurItem, typ, false );

			binNode.SchemaInfo = bsfInfo;
			if( binNode.NodeType != BinNodeType.VALUE ) {
				Error( binNode, "Type of node does not correspond schema" );
				ok = false;
			}
			else {
				BinValue binValue = (BinValue)binNode;
				if( binValue.Value.VarType != BinSchemaUtils.BinTypeCode2TypeCode( typ.TypeCode ) ) {
					Error( binNode, "Value node has wrong type" );
					ok = false;
				}
				if( binValue.BigEndian != typ.BigEndian ) {
					Error( binNode, "Value node has wrong byte order" );
					ok = false;
				}
				if( CurItem.restrictions != null && !query.QueryToBool( binValue, new( CurItem.restrictions ) ) ) {
					Error( binValue, "Restrictions rule failed" );
					ok = false;
				}
			}
			if( ok ) {
				bsfInfo.Validity = true;
				if( CurItem.AnnotationValueExists( "pointer" ) )
					pointers.Add( (BinValue)binNode );
			}
			return ok;
		}
		/// <summary>
		/// Resolves each recorded pointer through the directory element named by its pointer
		/// annotation. The target position comes from the element's pointer expression, or
		/// otherwise from the value itself. A false directory rule skips the pointer without a
		/// finding, and dependency detection is off for this pass.
		/// </summary>
		bool ValidatePointers( BinDocument root ) {
			query.DetectDependencies = false;
			bool ok = true;
			// Pointers that the structure checks below collect are not resolved in this pass.
			foreach( BinValue ptr in pointers.ToArray( ) ) {
				BinSchemaDirectoryElement bsd = root.Schema.FindDirectory( ptr.SchemaInfo.SchemaItem.GetAnnotationValue( "pointer" ) );
				if( bsd == null ) {
					Error( ptr, "Cannot find directory element" );
					ok = false;
					continue;
				}
				if( bsd.rule != null && !query.QueryToBool( ptr, new( bsd.rule ) ) )
					continue;
				// Example: a value of 0x40 with no pointer expression targets the node whose
				// Position is 64.
				long pos = bsd.pointer != null ? query.QueryToNumber( ptr, new( bsd.pointer ) ) : (long)ptr.Value;
				BinNode binNode = root.FindNodeByPosition( pos );
				Info( binNode, "Validating directory " + bsd.Name + " on object" );
				if( binNode == null || binNode.Position != pos ) {
					Error( ptr, "Pointer points to a wrong location" );
					ok = false;
					continue;
				}
				if( bsd.Type.TypeCode == BinTypeCode.ITEM_STRUCT ) {
					BinNode node = binNode;
					// Climbs through the parents and stops at the first one that starts at another
					// position, or at a structure whose parent is absent or already has
					// SchemaInfo. The stopping node becomes the target; if the climb passes the
					// root, the found node is kept.
					for( ; node != null; node = node.ParentNode )
						if( node.Position != pos )
							break;
						else if( node.NodeType == BinNodeType.STRUCT )
							if( (node.ParentNode == null) || (node.ParentNode.SchemaInfo != null) )
								break;
					if( node != null )
						binNode = node;
					ok &= ValidateStructure( bsd.Type, binNode );
				}
				else {
					BinSchemaInfo bsfInfo = new( null, bsd.Type, false );
					binNode.SchemaInfo = bsfInfo;
					if( binNode.NodeType != ( bsd.rep == null ? BinNodeType.VALUE : BinNodeType.VALUEARRAY ) ) {
						Error( binNode, "Type of node does not correspond schema" );
						ok = false;
						continue;
					}
					if( bsd.rep == null ) {
						BinValue binValue = (BinValue)binNode;
						if( binValue.VarType != BinSchemaUtils.BinTypeCode2TypeCode( bsd.Type.TypeCode ) ) {
							Error( binValue, "Value node has wrong type" );
							ok = false;
						}
						if( binValue.BigEndian != bsd.Type.BigEndian ) {
							Error( binValue, "Value node has wrong byte order" );
							ok = false;
						}
					}
					else {
						long size;
						if( BinSchemaUtils.IsAny( bsd.rep ) )
							size = long.MaxValue;
						else
							size = query.QueryToNumber( ptr, new( bsd.rep ) );
						BinValueArray binValue = (BinValueArray)binNode;
						if( binValue.VarType != BinSchemaUtils.BinTypeCode2TypeCode( bsd.Type.TypeCode ) ) {
							Error( binValue, "Array node has wrong type" );
							ok = false;
						}
						if( size != long.MaxValue && binValue.Count != size ) {
							Error( binValue, "Wrong size of array" );
							ok = false;
						}
						if( binValue.BigEndian != bsd.Type.BigEndian ) {
							Error( binNode, "Array node has wrong byte order" );
							ok = false;
						}
					}
					if( ok )
						bsfInfo.Validity = true;
				}
			}
			query.DetectDependencies = DetectDependencies;
			return ok;
		}

		/// <summary>
		/// Accepts sibling nodes of any kind whose Size values add up to exactly ArraySize.
		/// Example: with ArraySize 10, sizes 4, 4, 4 reach 12 and fail, while sizes 4 and 6 pass.
		/// An unbounded size takes every remaining sibling.
		/// </summary>
		bool ValidateDataheap( ref BinNode binNode, long ArraySize ) {
			Info( binNode, "Validating dataheap instead of original type" );
			bool fOk = true;
			long count = 0;
			while( binNode != null && count < ArraySize ) {
				count += binNode.Size;
				binNode = binNode.NextSibling;
			}
			if( ArraySize != long.MaxValue && count != ArraySize ) {
				// binNode has already moved past the consumed nodes, so this error goes to the
				// next sibling, which may be null.
				Error( binNode, "Wrong size of data heap" );
				fOk = false;
			}
			return fOk;
		}

		/// <summary>
		/// Expects one VALUEARRAY node with the type's value type code and byte order and, unless
		/// unbounded, exactly ArraySize elements. binNode advances only on success.
		/// </summary>
		bool ValidateArrayHardType( ref BinNode binNode, BinSchemaType typ, long ArraySize ) {
			if( CurItem.AnnotationValueExists( "dataheap" ) )
				return ValidateDataheap( ref binNode, ArraySize );
			//hard type
			bool ok = true;
			BinSchemaInfo bsfInfo = new( CurItem, typ, true );
			binNode.SchemaInfo = bsfInfo;
			if( binNode.NodeType != BinNodeType.VALUEARRAY ) {
				Error( binNode, "Type of node does not correspond schema" );
				ok = false;
			}
			else {
				BinValueArray binArray = (BinValueArray)binNode;
				if( binArray.VarType != BinSchemaUtils.BinTypeCode2TypeCode( typ.TypeCode ) ) {
					Error( binNode, "Array node has wrong type" );
					ok = false;
				}
				if( ArraySize != long.MaxValue && binArray.Count != ArraySize ) {
					Error( binNode, "Wrong size of array" );
					ok = false;
				}
				if( binArray.BigEndian != typ.BigEndian ) {
					Error( binNode, "Array node has wrong byte order" );
					ok = false;
				}
				if( ok ) {
					bsfInfo.Validity = true;
					binNode = binNode.NextSibling;
				}
			}
			return ok;
		}
		bool ValidateArrayHardTypeRestricted( ref BinNode binNode, BinSchemaType typ, long ArraySize, BinPathExpression bpe ) {
			if( CurItem.AnnotationValueExists( "dataheap" ) )
				return ValidateDataheap( ref binNode, ArraySize );
			//hard type
			bool ok = true;
			BinSchemaInfo bsfInfo = new( CurItem, typ, true );
			binNode.SchemaInfo = bsfInfo;
			if( binNode.NodeType != BinNodeType.VALUEARRAY ) {
				Error( binNode, "Type of node does not correspond schema" );
				ok = false;
			}
			else {
				BinValueArray binArray = (BinValueArray)binNode;
				if( binArray.VarType != BinSchemaUtils.BinTypeCode2TypeCode( typ.TypeCode ) ) {
					Error( binNode, "Value node has wrong type" );
					ok = false;
				}
				if( ArraySize != long.MaxValue && binArray.Count != ArraySize ) {
					Error( binNode, "Wrong size of array" );
					ok = false;
				}
				if( binArray.BigEndian != typ.BigEndian ) {
					Error( binNode, "Value node has wrong byte order" );
					ok = false;
				}
			}
			if( ok ) {
				// The array node is taken out of CurObj's children, and its elements are put in
				// its place one by one as BinValue nodes. Each is checked with query.Index set to
				// its position. binNode must be a child of CurObj, or oldNode is null.
				HugeListNode<BinNode> oldNode = CurObj.ChildNodes.Find( binNode );
				HugeListNode<BinNode> node = oldNode.Previous;
				CurObj.ChildNodes.Remove( oldNode );
				BinValueArray binValueArray = (BinValueArray)binNode;

				query.StartIndex( );
				query.DetectDependencies = false;
				long count;
				for( count = 0; count < binValueArray.Count; count++ ) {
					query.Index = count;
					BinValue binValue = new( binValueArray.GetValue( count ) ) { BigEndian = binValueArray.BigEndian, ParentNode = CurObj };
					if( node == null ) {
						CurObj.ChildNodes.AddFirst( binValue );
						node = CurObj.ChildNodes.First;
					}
					else {
						CurObj.ChildNodes.AddAfter( node, binValue );
						node = node.Next;
					}
					// The first failing element is removed at once and checking stops, so count is
					// the number of elements that passed.
					if( !query.QueryToBool( binValue, bpe ) ) {
						Warning( binValue, "Restrictions rule failed" );
						HugeListNode<BinNode> prevNode = node.Previous;
						node.Value.ParentNode = null;
						CurObj.ChildNodes.Remove( node );
						node = prevNode;
						break;
					}
				}
				query.DetectDependencies = DetectDependencies;
				query.EndIndex( );
				if( count < binValueArray.Count ) {
					Error( binNode, "Array did not pass restrictions test" );
					ok = false;
				}
				// Removes the elements that passed and puts the array back after its old
				// predecessor. Example: with 5 elements where index 2 fails, count is 2, and two
				// removals bring node back to the original predecessor.
				for( ; count > 0; count-- ) {
					HugeListNode<BinNode> prevNode = node.Previous;
					node.Value.ParentNode = null;
					CurObj.ChildNodes.Remove( node );
					node = prevNode;
				}
				if( node == null )
					CurObj.ChildNodes.AddFirst( binValueArray );
				else
					CurObj.ChildNodes.AddAfter( node, binValueArray );
			}
			if( ok ) {
				bsfInfo.Validity = true;
				binNode = binNode.NextSibling;
			}
			return ok;
		}

		/// <summary>
		/// Matches up to ArraySize consecutive structures and stops at the first failure, leaving
		/// binNode on it. A bounded array needs exactly ArraySize matches; an unbounded one needs
		/// at least one. Example: ArraySize 3 with two matches gives count 2 and a size error.
		/// </summary>
		bool ValidateArrayUserType( ref BinNode binNode, long ArraySize ) {
			bool ok;
			BinSchemaType typ = CurItem.Types[ 0 ];
			query.StartIndex( );

			long count;
			for( count = 0; count < ArraySize && binNode != null; count++ ) {
				query.Index = count;
				if( CurItem.Implicit ) {
					if( !ValidateTypeImplicit( typ, ref binNode ) )
						break;
				}
				else {
					if( !ValidateType( typ, binNode ) )
						break;
					binNode = binNode.NextSibling;
				}
			}
			query.EndIndex( );
			if( ArraySize == long.MaxValue ) {
				if( count == 0 ) {
					Error( "Empty array" );
					ok = false;
				}
				else
					ok = true;
			}
			else {
				ok = ArraySize - count == 0;
				if( !ok )
					Error( "Wrong size of array" );
			}
			// Success also clears the findings of the failed attempt that ended an unbounded
			// array.
			if( ok )
				CancelErrors( );
			return ok;
		}
		/// <summary>
		/// Counts the same way as ValidateArrayUserType, but each element is chosen by ValidateEnum
		/// among the item's types.
		/// </summary>
		bool ValidateArrayEnums( ref BinNode binNode, long ArraySize ) {
			query.StartIndex( );

			long count;
			for( count = 0; count < ArraySize && binNode != null; count++ ) {
				query.Index = count;
				if( !ValidateEnum( ref binNode ) )
					break;
			}
			query.EndIndex( );
			bool ok;
			if( ArraySize == long.MaxValue ) {
				if( count == 0 ) {
					Error( "Empty array" );
					ok = false;
				}
				else
					ok = true;
			}
			else {
				ok = ArraySize - count == 0;
				if( !ok )
					Error( "Wrong size of array" );
			}
			if( ok )
				CancelErrors( );
			return ok;
		}
	}
}
