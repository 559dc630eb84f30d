#!/bin/bash
echo "Sample Game 1.1.0.102 started with: $@"
sleep 5
echo "Sample Game exiting"
